using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LANNEVEL.Common.Encoding
{
	/// <summary>
	/// One uuencoded file found in a text: Start is the offset of "begin", End the offset of the
	/// last character of the closing "end" line, both inclusive.
	/// </summary>
	public class UueFile
	{
		private int _iStart;
		private int _iEnd;
		private string _strFileName;
		private byte[] _oData;

		internal UueFile(int start, int end, string fileName, byte[] data)
		{
			_iStart = start;
			_iEnd = end;
			_strFileName = fileName;
			_oData = data;
		}

		public int Start
		{
			get { return _iStart; }
		}

		public int End
		{
			get { return _iEnd; }
		}

		public string FileName
		{
			get { return _strFileName; }
		}

		public byte[] Data
		{
			get { return _oData; }
		}
	}

	/// <summary>
	/// The uuencoded files of a text, in the order they appear. A block runs from a line
	/// "begin &lt;mode&gt; &lt;name&gt;" to a line "end"; a block without its "end" line is not a file.
	/// </summary>
	public class UueMessage : IEnumerable
	{
		private static readonly Regex _oBegin = new Regex(@"^begin [0-7]{3,4} (.*)$", RegexOptions.Multiline);

		private List<UueFile> _oFiles = new List<UueFile>();

		public UueMessage(string text)
		{
			Match begin = _oBegin.Match(text);
			while (begin.Success)
			{
				int position = begin.Index + begin.Length;
				List<byte> data = new List<byte>();
				int end = -1;
				while (position < text.Length)
				{
					// The line after the current position; the first is the rest of the begin line.
					int lineStart = text.IndexOf('\n', position);
					if (lineStart == -1)
					{
						break;
					}
					lineStart++;
					int lineEnd = text.IndexOf('\n', lineStart);
					if (lineEnd == -1)
					{
						lineEnd = text.Length;
					}
					string line = text.Substring(lineStart, lineEnd - lineStart).TrimEnd('\r');
					position = lineStart;
					if (line == "end")
					{
						end = lineStart + 2;
						break;
					}
					DecodeLine(line, data);
				}
				if (end == -1)
				{
					break;
				}
				_oFiles.Add(new UueFile(begin.Index, end, begin.Groups[1].Value.TrimEnd('\r'), data.ToArray()));
				begin = _oBegin.Match(text, end + 1);
			}
		}

		/// <summary>
		/// The first character gives the byte count; each further four characters carry three bytes,
		/// six bits each as (c - 32) &amp; 63, so both ' ' and '`' stand for zero.
		/// </summary>
		private static void DecodeLine(string line, List<byte> data)
		{
			if (line.Length == 0)
			{
				return;
			}
			int count = (line[0] - 32) & 63;
			for (int i = 1; count > 0; i += 4)
			{
				int value = 0;
				for (int j = 0; j < 4; j++)
				{
					char c = i + j < line.Length ? line[i + j] : ' ';
					value = (value << 6) | ((c - 32) & 63);
				}
				for (int j = 2; j >= 0 && count > 0; j--, count--)
				{
					data.Add((byte)(value >> (8 * j)));
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			return _oFiles.GetEnumerator();
		}
	}
}
