using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace LANNEVEL.Common.Encoding
{
	/// <summary>
	/// RFC 2047 encoded words in message headers: =?charset?B?base64?= and =?charset?Q?text?=.
	/// </summary>
	public static class MessageEncoder
	{
		private static readonly Regex _oEncodedWord = new Regex(@"=\?([^?\s]+)\?([BbQq])\?([^?\s]*)\?=", RegexOptions.Compiled);

		// The address specials of RFC 5322; a decoded display name holding one is quoted.
		private const string ADDRESS_SPECIALS = "()<>[]:;@\\,.\"";

		/// <summary>
		/// Encodes the non-ASCII words of a header value as UTF-8 B encoded words. Plain ASCII text is
		/// returned unchanged. Neighbouring words that need encoding share one run, with the space
		/// between them inside it, since a decoder drops the white space between two encoded words.
		/// With isAddress, quotes around an encoded run are dropped (encoded words may not stand in a
		/// quoted string) and an angle-bracket address is never encoded.
		/// </summary>
		public static string EscapeHeader(string value, bool isAddress)
		{
			if (value == null || !HasNonAscii(value))
			{
				return value;
			}

			string[] words = value.Split(' ');
			StringBuilder result = new StringBuilder();
			int i = 0;
			while (i < words.Length)
			{
				if (i > 0)
				{
					result.Append(' ');
				}
				if (!HasNonAscii(words[i]) || (isAddress && words[i].StartsWith("<")))
				{
					result.Append(words[i]);
					i++;
					continue;
				}
				// Extends the run over following words up to the last one that needs encoding.
				int last = i;
				for (int j = i + 1; j < words.Length && !(isAddress && words[j].StartsWith("<")); j++)
				{
					if (HasNonAscii(words[j]))
					{
						last = j;
					}
				}
				string run = string.Join(" ", words, i, last - i + 1);
				if (isAddress && run.Length > 1 && run.StartsWith("\"") && run.EndsWith("\""))
				{
					run = run.Substring(1, run.Length - 2);
				}
				result.Append(EncodeRun(run));
				i = last + 1;
			}
			return result.ToString();
		}

		/// <summary>
		/// Decodes the encoded words of a header value. White space between two encoded words is
		/// dropped; other text is kept. A word in an unknown charset stays as it is. With isAddress,
		/// decoded text holding an address special is quoted, so the address still parses.
		/// </summary>
		public static string UnescapeHeader(string value, bool isAddress)
		{
			if (value == null || value.IndexOf("=?") == -1)
			{
				return value;
			}

			StringBuilder result = new StringBuilder();
			int position = 0;
			bool lastWasEncoded = false;
			foreach (Match match in _oEncodedWord.Matches(value))
			{
				string between = value.Substring(position, match.Index - position);
				string decoded = DecodeWord(match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value);
				if (decoded == null)
				{
					result.Append(between).Append(match.Value);
					lastWasEncoded = false;
				}
				else
				{
					if (!(lastWasEncoded && between.Trim().Length == 0))
					{
						result.Append(between);
					}
					// A word already inside a quoted string (an odd number of quotes before it) is not
					// quoted again.
					bool insideQuotes = value.Substring(0, match.Index).Split('"').Length % 2 == 0;
					if (isAddress && !insideQuotes && decoded.IndexOfAny(ADDRESS_SPECIALS.ToCharArray()) != -1)
					{
						decoded = "\"" + decoded.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
					}
					result.Append(decoded);
					lastWasEncoded = true;
				}
				position = match.Index + match.Length;
			}
			result.Append(value.Substring(position));
			return result.ToString();
		}

		/// <summary>
		/// News allows one author mailbox where mail allows a list, groups and bare local names:
		/// the first mailbox is kept, written as "name &lt;address&gt;", or the address alone when
		/// it has no name.
		/// </summary>
		public static string MailToNewsName(string value)
		{
			string name, email;
			LANNEVEL.Common.MIME.Message.DecodeAddress(value, out name, out email);
			if (string.IsNullOrEmpty(email))
			{
				return value;
			}
			if (name == email)
			{
				return email;
			}
			if (HasNonAscii(name))
			{
				name = EscapeHeader(name, true);
			}
			else if (name.IndexOfAny(ADDRESS_SPECIALS.ToCharArray()) != -1)
			{
				name = "\"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			}
			return name + " <" + email + ">";
		}

		private static bool HasNonAscii(string value)
		{
			foreach (char c in value)
			{
				if (c > 127)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Writes text as B encoded words of at most 45 UTF-8 bytes each (60 base64 characters), so
		/// every word stays below the 75 character limit. Surrogate pairs are never split.
		/// </summary>
		private static string EncodeRun(string text)
		{
			List<string> words = new List<string>();
			int start = 0;
			while (start < text.Length)
			{
				int end = start;
				int bytes = 0;
				while (end < text.Length)
				{
					int length = char.IsHighSurrogate(text[end]) && end + 1 < text.Length ? 2 : 1;
					int count = System.Text.Encoding.UTF8.GetByteCount(text.Substring(end, length));
					if (bytes + count > 45)
					{
						break;
					}
					bytes += count;
					end += length;
				}
				words.Add("=?utf-8?B?" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text.Substring(start, end - start))) + "?=");
				start = end;
			}
			return string.Join(" ", words.ToArray());
		}

		private static string DecodeWord(string charset, string type, string text)
		{
			// RFC 2231 may add a language after '*': utf-8*en.
			if (charset.IndexOf('*') != -1)
			{
				charset = charset.Substring(0, charset.IndexOf('*'));
			}
			System.Text.Encoding encoding;
			try
			{
				encoding = System.Text.Encoding.GetEncoding(charset);
			}
			catch (ArgumentException)
			{
				return null;
			}
			catch (NotSupportedException)
			{
				return null;
			}

			byte[] data;
			if (type == "B" || type == "b")
			{
				try
				{
					data = Convert.FromBase64String(text.PadRight((text.Length + 3) / 4 * 4, '='));
				}
				catch (FormatException)
				{
					return null;
				}
			}
			else
			{
				List<byte> bytes = new List<byte>();
				for (int i = 0; i < text.Length; i++)
				{
					int hex;
					if (text[i] == '_')
					{
						bytes.Add((byte)' ');
					}
					else if (text[i] == '=' && i + 2 < text.Length && int.TryParse(text.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out hex))
					{
						bytes.Add((byte)hex);
						i += 2;
					}
					else
					{
						bytes.Add((byte)text[i]);
					}
				}
				data = bytes.ToArray();
			}
			return encoding.GetString(data);
		}
	}
}
