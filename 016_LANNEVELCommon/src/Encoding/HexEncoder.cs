using System;
using System.Text;

namespace LANNEVEL.Common.Encoding
{
	/// <summary>
	/// Writes bytes as upper-case hexadecimal, the form MD5.HexEncodedHash gives, so keys made by
	/// either compare equal.
	/// </summary>
	public static class HexEncoder
	{
		public static string ToHexString(byte[] data, int offset, int length)
		{
			StringBuilder result = new StringBuilder(length * 2);
			for (int i = offset; i < offset + length; i++)
			{
				result.Append(data[i].ToString("X2"));
			}
			return result.ToString();
		}
	}
}
