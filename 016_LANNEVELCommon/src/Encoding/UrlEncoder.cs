using System;
using System.Text;

namespace LANNEVEL.Common.Encoding
{
	/// <summary>
	/// Percent-encodes text for a URL path segment or query value.
	/// </summary>
	public static class UrlEncoder
	{
		/// <summary>
		/// Every UTF-8 byte outside the unreserved set (letters, digits, '-', '.', '_', '~') becomes
		/// %XX, so "a b/c" gives "a%20b%2Fc" and a newsgroup name such as "comp.lang.c" is unchanged.
		/// </summary>
		public static string EncodeQueryString(string value)
		{
			StringBuilder result = new StringBuilder();
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(value))
			{
				if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9')
					|| b == '-' || b == '.' || b == '_' || b == '~')
				{
					result.Append((char)b);
				}
				else
				{
					result.Append('%').Append(b.ToString("X2"));
				}
			}
			return result.ToString();
		}
	}
}
