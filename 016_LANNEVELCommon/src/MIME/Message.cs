using System;
using System.Text;
using LANNEVEL.Common.Encoding;

namespace LANNEVEL.Common.MIME
{
	/// <summary>
	/// A MIME message: parsed from a raw article or mail, or built part by part and written out.
	/// </summary>
	public class Message
	{
		private Part _oRoot;

		/// <summary>
		/// Parses raw message bytes, headers first. Text without a charset is read as UTF-8 unless
		/// the message's Content-Type names another.
		/// </summary>
		public Message(byte[] raw)
		{
			_oRoot = new Part(Part.RawEncoding.GetString(raw), System.Text.Encoding.UTF8);
		}

		/// <summary>
		/// Parses a message that was read as text in the named charset; text without a charset of
		/// its own is read in that charset.
		/// </summary>
		public Message(string raw, string charsetName)
		{
			System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(charsetName);
			_oRoot = new Part(Part.RawEncoding.GetString(encoding.GetBytes(raw)), encoding);
		}

		/// <summary>
		/// Starts a message to build: multipart/mixed with the given boundary, else text/plain.
		/// </summary>
		public Message(string boundary, bool multipart)
		{
			_oRoot = new Part();
			if (multipart)
			{
				_oRoot.ContentType = "multipart/mixed; boundary=\"" + boundary + "\"";
			}
		}

		/// <summary>
		/// The body parts; none for a single-part message.
		/// </summary>
		public Parts Parts
		{
			get { return _oRoot.Parts; }
		}

		/// <summary>
		/// The decoded body text of a single-part message.
		/// </summary>
		public override string ToString()
		{
			return _oRoot.ToString();
		}

		/// <summary>
		/// The message in its transfer form: its content headers, its body, or both with the blank
		/// line between them.
		/// </summary>
		public byte[] ToString(bool head, bool body)
		{
			StringBuilder output = new StringBuilder();
			if (head)
			{
				output.Append("MIME-Version: 1.0\r\n");
				_oRoot.WriteHeaders(output);
				if (body)
				{
					output.Append("\r\n");
				}
			}
			if (body)
			{
				_oRoot.WriteBody(output);
			}
			return Part.RawEncoding.GetBytes(output.ToString());
		}

		/// <summary>
		/// Splits the first mailbox of an address header into its display name and address. Takes
		/// "name &lt;address&gt;", "address (name)" and a bare address; encoded words in the name are
		/// decoded and its quotes removed. Without a name the address stands as the name; without any
		/// address email is null. "&lt;&gt;" (the SMTP null sender) gives an empty address.
		/// </summary>
		public static void DecodeAddress(string address, out string name, out string email)
		{
			name = string.Empty;
			email = null;
			if (address == null)
			{
				return;
			}

			// Decoded in address form, a name holding a comma comes back quoted. The first mailbox
			// ends at a comma outside quotes, brackets and comments.
			address = MessageEncoder.UnescapeHeader(address, true);
			bool quoted = false;
			int depth = 0;
			int end = address.Length;
			for (int i = 0; i < address.Length && end == address.Length; i++)
			{
				char c = address[i];
				if (c == '\\')
				{
					i++;
				}
				else if (c == '"')
				{
					quoted = !quoted;
				}
				else if (!quoted && (c == '<' || c == '('))
				{
					depth++;
				}
				else if (!quoted && (c == '>' || c == ')') && depth > 0)
				{
					depth--;
				}
				else if (!quoted && depth == 0 && c == ',')
				{
					end = i;
				}
			}
			string mailbox = address.Substring(0, end).Trim();

			int open = mailbox.LastIndexOf('<');
			int close = open == -1 ? -1 : mailbox.IndexOf('>', open);
			if (close != -1)
			{
				email = mailbox.Substring(open + 1, close - open - 1).Trim();
				name = mailbox.Substring(0, open).Trim();
			}
			else if (mailbox.IndexOf('(') != -1 && mailbox.LastIndexOf(')') > mailbox.IndexOf('('))
			{
				open = mailbox.IndexOf('(');
				email = mailbox.Substring(0, open).Trim();
				name = mailbox.Substring(open + 1, mailbox.LastIndexOf(')') - open - 1).Trim();
			}
			else if (mailbox.Length > 0)
			{
				email = mailbox;
			}

			if (name.Length > 1 && name.StartsWith("\"") && name.EndsWith("\""))
			{
				name = name.Substring(1, name.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\");
			}
			if (name.Length == 0 && email != null)
			{
				name = email;
			}
		}

		/// <summary>
		/// The charset parameter of a Content-Type value, without quotes; null when there is none.
		/// </summary>
		public static string DecodeCharset(string contentType)
		{
			return Part.GetParameter(contentType, "charset");
		}
	}
}
