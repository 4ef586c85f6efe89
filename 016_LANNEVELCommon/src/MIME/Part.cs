using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using LANNEVEL.Common.Encoding;

namespace LANNEVEL.Common.MIME
{
	/// <summary>
	/// One MIME entity: its content headers and either its decoded data or, for multipart types, its
	/// body parts. Raw entities are handled as ISO-8859-1 strings, which map every byte to one
	/// character and back, so boundaries and headers can be searched as text without losing bytes.
	/// </summary>
	public class Part
	{
		#region Fields
		internal static readonly System.Text.Encoding RawEncoding = System.Text.Encoding.GetEncoding(28591);

		private string _strContentType = "text/plain";
		private string _strContentID = string.Empty;
		private string _strFileName = string.Empty;
		private string _strDisposition = string.Empty;
		private byte[] _oData = new byte[0];
		private EncodingType _eEncodingType = EncodingType.QuotedPrintable;
		private Parts _oParts = new Parts();
		private System.Text.Encoding _oDefaultEncoding = System.Text.Encoding.UTF8;
		#endregion

		#region Constructors
		public Part()
		{
		}

		/// <summary>
		/// Parses a raw entity. Text without a charset of its own is read in defaultEncoding, and the
		/// entity's own charset becomes the default of its body parts.
		/// </summary>
		internal Part(string raw, System.Text.Encoding defaultEncoding)
		{
			_oDefaultEncoding = defaultEncoding;

			// A blank line ends the headers; an entity starting with one has none.
			string headers = string.Empty;
			string body = raw;
			if (!raw.StartsWith("\r\n") && !raw.StartsWith("\n"))
			{
				Match separator = Regex.Match(raw, @"\r?\n\r?\n");
				headers = separator.Success ? raw.Substring(0, separator.Index) : raw;
				body = separator.Success ? raw.Substring(separator.Index + separator.Length) : string.Empty;
			}
			else
			{
				body = raw.Substring(raw.IndexOf('\n') + 1);
			}

			string transferEncoding = string.Empty;
			foreach (string line in Regex.Replace(headers, @"\r?\n[ \t]", " ").Split('\n'))
			{
				int colon = line.IndexOf(':');
				if (colon == -1)
				{
					continue;
				}
				string value = line.Substring(colon + 1).Trim();
				switch (line.Substring(0, colon).Trim().ToLowerInvariant())
				{
					case "content-type":
						_strContentType = value;
						break;
					case "content-transfer-encoding":
						transferEncoding = value.ToLowerInvariant();
						break;
					case "content-id":
						_strContentID = value;
						break;
					case "content-disposition":
						_strDisposition = value;
						break;
				}
			}

			string fileName = GetParameter(_strDisposition, "filename") ?? GetParameter(_strContentType, "name");
			if (fileName != null)
			{
				// Raw 8-bit names are read in the default charset, encoded words by their own.
				_strFileName = MessageEncoder.UnescapeHeader(_oDefaultEncoding.GetString(RawEncoding.GetBytes(fileName)), false);
			}

			string boundary = GetParameter(_strContentType, "boundary");
			if (_strContentType.ToLowerInvariant().StartsWith("multipart/") && !string.IsNullOrEmpty(boundary))
			{
				_oData = RawEncoding.GetBytes(body);
				ParseParts(body, boundary);
			}
			else if (transferEncoding == "base64")
			{
				_eEncodingType = EncodingType.Base64;
				_oData = DecodeBase64(body);
			}
			else if (transferEncoding == "quoted-printable")
			{
				_oData = DecodeQuotedPrintable(body);
			}
			else
			{
				_oData = RawEncoding.GetBytes(body);
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// The full Content-Type value with its parameters; text/plain when the header is missing.
		/// </summary>
		public string ContentType
		{
			get { return _strContentType; }
			set { _strContentType = value; }
		}

		/// <summary>
		/// The Content-ID value as written, with its angle brackets; empty when there is none.
		/// </summary>
		public string ContentID
		{
			get { return _strContentID; }
			set { _strContentID = value; }
		}

		/// <summary>
		/// The file name from Content-Disposition, else from the Content-Type name parameter; empty
		/// when there is none.
		/// </summary>
		public string FileName
		{
			get { return _strFileName; }
			set { _strFileName = value; }
		}

		/// <summary>
		/// The content without its transfer encoding.
		/// </summary>
		public byte[] Data
		{
			get { return _oData; }
			set { _oData = value; }
		}

		public EncodingType EncodingType
		{
			get { return _eEncodingType; }
			set { _eEncodingType = value; }
		}

		/// <summary>
		/// The charset of ContentType; the default one when it names none or an unknown one.
		/// </summary>
		public System.Text.Encoding Encoding
		{
			get
			{
				string charset = GetParameter(_strContentType, "charset");
				if (!string.IsNullOrEmpty(charset))
				{
					try
					{
						return System.Text.Encoding.GetEncoding(charset);
					}
					catch (ArgumentException)
					{
					}
					catch (NotSupportedException)
					{
					}
				}
				return _oDefaultEncoding;
			}
		}

		/// <summary>
		/// A part declared as an attachment, one with a file name, and any part that is neither text
		/// nor multipart (an inline picture, say) is an attachment.
		/// </summary>
		public bool IsAttachment
		{
			get
			{
				string type = _strContentType.ToLowerInvariant();
				return _strDisposition.ToLowerInvariant().StartsWith("attachment") || _strFileName != string.Empty
					|| !(type.StartsWith("text/") || type.StartsWith("multipart/"));
			}
		}

		public Parts Parts
		{
			get { return _oParts; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The data as text in the part's charset.
		/// </summary>
		public override string ToString()
		{
			return Encoding.GetString(_oData);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Reads a parameter such as charset or boundary from a header value, case-insensitively,
		/// with the quotes of a quoted value removed; null when it is absent.
		/// </summary>
		internal static string GetParameter(string headerValue, string name)
		{
			if (headerValue == null)
			{
				return null;
			}
			Match match = Regex.Match(headerValue, @";\s*" + Regex.Escape(name) + @"\s*=\s*(""((?:[^""\\]|\\.)*)""|[^;\s]*)", RegexOptions.IgnoreCase);
			if (!match.Success)
			{
				return null;
			}
			if (match.Groups[2].Success)
			{
				return Regex.Replace(match.Groups[2].Value, @"\\(.)", "$1");
			}
			return match.Groups[1].Value;
		}

		/// <summary>
		/// Writes the content headers, each line ending in CRLF. A multipart part has no transfer
		/// encoding of its own; a part with a file name is written as an attachment.
		/// </summary>
		internal void WriteHeaders(StringBuilder output)
		{
			output.Append("Content-Type: ").Append(_strContentType).Append("\r\n");
			if (_oParts.Count == 0)
			{
				output.Append("Content-Transfer-Encoding: ").Append(_eEncodingType == EncodingType.Base64 ? "base64" : "quoted-printable").Append("\r\n");
			}
			if (_strContentID != string.Empty)
			{
				output.Append("Content-ID: ").Append(_strContentID).Append("\r\n");
			}
			if (_strFileName != string.Empty)
			{
				output.Append("Content-Disposition: attachment; filename=\"").Append(MessageEncoder.EscapeHeader(_strFileName, false)).Append("\"\r\n");
			}
		}

		/// <summary>
		/// Writes the body: the body parts between boundary lines, else the data in its transfer
		/// encoding.
		/// </summary>
		internal void WriteBody(StringBuilder output)
		{
			if (_oParts.Count > 0)
			{
				string boundary = GetParameter(_strContentType, "boundary");
				foreach (Part part in _oParts)
				{
					output.Append("--").Append(boundary).Append("\r\n");
					part.WriteHeaders(output);
					output.Append("\r\n");
					part.WriteBody(output);
					output.Append("\r\n");
				}
				output.Append("--").Append(boundary).Append("--\r\n");
			}
			else if (_eEncodingType == EncodingType.Base64)
			{
				output.Append(Convert.ToBase64String(_oData, Base64FormattingOptions.InsertLineBreaks));
			}
			else
			{
				EncodeQuotedPrintable(_oData, output);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Splits a multipart body at its boundary lines ("--boundary" at the start of a line). The
		/// line break before a boundary line belongs to the boundary; the preamble and the epilogue
		/// are no parts. A body cut off before its closing "--boundary--" keeps its last part.
		/// </summary>
		private void ParseParts(string body, string boundary)
		{
			string delimiter = "--" + boundary;
			int start = -1;
			int position = 0;
			while (true)
			{
				int index = body.IndexOf(delimiter, position, StringComparison.Ordinal);
				while (index > 0 && body[index - 1] != '\n')
				{
					index = body.IndexOf(delimiter, index + 1, StringComparison.Ordinal);
				}
				if (index == -1)
				{
					if (start != -1)
					{
						_oParts.Add(new Part(body.Substring(start), Encoding));
					}
					return;
				}
				if (start != -1)
				{
					int end = index;
					if (end > start && body[end - 1] == '\n')
					{
						end--;
					}
					if (end > start && body[end - 1] == '\r')
					{
						end--;
					}
					_oParts.Add(new Part(body.Substring(start, end - start), Encoding));
				}
				if (string.CompareOrdinal(body, index + delimiter.Length, "--", 0, 2) == 0)
				{
					return;
				}
				int lineEnd = body.IndexOf('\n', index);
				if (lineEnd == -1)
				{
					return;
				}
				start = lineEnd + 1;
				position = start;
			}
		}

		private static byte[] DecodeBase64(string text)
		{
			StringBuilder clean = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/')
				{
					clean.Append(c);
				}
			}
			// A single leftover character carries no whole byte.
			if (clean.Length % 4 == 1)
			{
				clean.Length--;
			}
			while (clean.Length % 4 != 0)
			{
				clean.Append('=');
			}
			return Convert.FromBase64String(clean.ToString());
		}

		/// <summary>
		/// "=XX" gives a byte and "=" at a line end joins the lines (a soft break); trailing white
		/// space on a line is padding and is dropped. A '=' not followed by two hex digits is kept.
		/// </summary>
		private static byte[] DecodeQuotedPrintable(string text)
		{
			List<byte> result = new List<byte>(text.Length);
			string[] lines = text.Split('\n');
			for (int l = 0; l < lines.Length; l++)
			{
				string line = lines[l].TrimEnd('\r').TrimEnd(' ', '\t');
				bool soft = line.EndsWith("=");
				if (soft)
				{
					line = line.Substring(0, line.Length - 1);
				}
				for (int i = 0; i < line.Length; i++)
				{
					int hex;
					if (line[i] == '=' && i + 2 < line.Length && int.TryParse(line.Substring(i + 1, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out hex))
					{
						result.Add((byte)hex);
						i += 2;
					}
					else
					{
						result.Add((byte)line[i]);
					}
				}
				if (!soft && l < lines.Length - 1)
				{
					result.Add((byte)'\r');
					result.Add((byte)'\n');
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Line breaks in the data become CRLF; other bytes outside printable ASCII, '=', white space
		/// before a line break and a '.' that would start a line are written as =XX. Lines are broken
		/// with a soft "=" to stay within 76 characters.
		/// </summary>
		private static void EncodeQuotedPrintable(byte[] data, StringBuilder output)
		{
			int lineLength = 0;
			for (int i = 0; i < data.Length; i++)
			{
				byte b = data[i];
				if (b == '\r' && i + 1 < data.Length && data[i + 1] == '\n')
				{
					i++;
					b = (byte)'\n';
				}
				if (b == '\n')
				{
					output.Append("\r\n");
					lineLength = 0;
					continue;
				}
				bool beforeBreak = i + 1 == data.Length || data[i + 1] == '\r' || data[i + 1] == '\n';
				string piece;
				if ((b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !beforeBreak))
				{
					piece = ((char)b).ToString();
				}
				else
				{
					piece = "=" + b.ToString("X2");
				}
				if (lineLength + piece.Length > 75)
				{
					output.Append("=\r\n");
					lineLength = 0;
				}
				if (lineLength == 0 && piece == ".")
				{
					piece = "=2E";
				}
				output.Append(piece);
				lineLength += piece.Length;
			}
		}
		#endregion
	}
}
