/*
 * Reads CR/LF- or LF-terminated lines as raw bytes from a stream, filling a buffer in chunks of
 * 8192 bytes and returning each line without its terminator. Bytes read past the last returned
 * line stay in the buffer, and the Read override serves them first, so line reads and block reads
 * can be mixed. The buffer starts at 16384 bytes and grows by doubling, but only up to MaxBuffer.
 */
using System;
using System.IO;
using System.Text;

namespace LANNEVEL.Common.IO
{
	public class BinaryLineReader : BinaryReader
	{
		/// <summary>
		/// End of the bytes filled so far; the next chunk is written here.
		/// </summary>
		int _iStart;
		/// <summary>
		/// Start of the bytes not yet returned to the caller.
		/// </summary>
		int _iOffset;
		/// <summary>
		/// Position of the line feed found by ReadLine, or -1 while none is buffered.
		/// </summary>
		int _iEnd;
		byte[] _oInput;
		int _iMaxBuffer;

		static int _iHugebuffer = 16384;
		static int _iReadbuffer = 8192;

		public BinaryLineReader(Stream s) : base(s) 
		{
			_iMaxBuffer = _iHugebuffer;
			_oInput = new byte[_iHugebuffer];
		}

        public int MaxBuffer
        {
            get { return _iMaxBuffer; }
            set { _iMaxBuffer = value;  }
        }

        /// <summary>
        /// At end of stream this raises IOException rather than returning null, and that includes a
        /// final line with no line feed.
        /// </summary>
        public byte[] ReadLine()
        {
            byte[] aline = null;

            do
            {
                _iEnd = Array.IndexOf(_oInput, (byte)0x0a, _iOffset);

                if (_iEnd == -1)
                {
                    // Less than one chunk of room remains, so the unread bytes move to the front
                    // and the rest is zeroed. With length 16384, offset 10000 and start 12000,
                    // 2000 bytes move and start becomes 2000.
                    if (_iStart > (_oInput.Length - _iReadbuffer))
                    {
                        Array.Copy(_oInput, _iOffset, _oInput, 0, _iStart - _iOffset);
                        Array.Clear(_oInput, _iStart - _iOffset, _oInput.Length - (_iStart - _iOffset));
                        _iStart -= _iOffset;
                        _iOffset = 0;
                    }

                    // With the default MaxBuffer of 16384, a pending line of more than 8192 bytes
                    // with no line feed throws.
                    if (_iStart > _iMaxBuffer - _iReadbuffer)
                    {
                        throw new ArgumentException("Line is too long to fit in buffer");
                    }

                    if (_iStart + _iReadbuffer > _oInput.Length)
                    {
                        byte[] bIncrBuffer = new byte[Math.Min(_oInput.Length * 2, _iMaxBuffer)];

                        Array.Copy(_oInput, 0, bIncrBuffer, 0, _oInput.Length);

                        _oInput = bIncrBuffer;
                    }

                    // Calls BinaryReader.Read directly, bypassing this class's Read override.
                    int read = base.Read(_oInput, _iStart, _iReadbuffer);

                    if (read == 0)
                    {
                        throw new IOException("No data could be read");
                    }

                    _iStart += read;
                }
                else
                {
                    // A CR just before the line feed is excluded. For ab followed by CR LF at
                    // offset 0, the feed is at 3, the line is ab and the next offset is 4.
                    if (_iEnd > 0 && _oInput[_iEnd - 1] == 0x0d)
                    {
                        _iEnd--;
                    }

                    aline = new byte[_iEnd - _iOffset];

                    Array.Copy(_oInput, _iOffset, aline, 0, _iEnd - _iOffset);

                    if (_oInput[_iEnd] == 0x0d)
                    {
                        _iEnd += 2;
                    }
                    else
                    {
                        _iEnd++;
                    }

                    _iOffset = _iEnd;
                }
            }
            while (_iEnd < 0);

            return aline;
        }

        public string ReadStringLine()
        {
            byte[] aline = ReadLine();

            if (aline == null)
            {
                return null;
            }
            else
            {
                return System.Text.Encoding.UTF8.GetString(aline);
            }
        }

		public override int Read(byte[] buffer, int index, int count)
		{
			// Bytes buffered past the last line. When there are fewer than count, only these are
			// returned, as a short read.
			int iExcess = _iStart - _iOffset;

			if (iExcess > 0)
			{
                if (iExcess >= count)
                {
                    Array.Copy(_oInput, _iOffset, buffer, index, count);
                    _iOffset += count;

                    return count;
                }
                else
                {
                    Array.Copy(_oInput, _iOffset, buffer, index, iExcess);
                    _iOffset += iExcess;
                    count -= iExcess;
                    index += iExcess;

                    return iExcess;
                }
			}

			return iExcess + base.Read (buffer, index, count);
		}
	}
}
