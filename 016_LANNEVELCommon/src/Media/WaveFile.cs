/*
 * Reads a RIFF WAVE stream into two raw byte arrays, the body of the "fmt " chunk and the body of
 * the "data" chunk, and writes them back out as a WAVE file holding just those two chunks. The +
 * operator joins sample bytes without decoding them, so it only makes sense for sounds whose
 * format chunks agree. The joined sound takes the first sound's format.
 */
using System;
using System.IO;

namespace LANNEVEL.Common.Media
{
    /// <summary>
    /// A RIFF WAVE sound: its format chunk and its sample data. Sounds of one format can be joined
    /// one after the other.
    /// </summary>
    public class WaveFile
    {
        /// <summary>
        /// Body of the "fmt " chunk as read, without its id and size; SaveToStream writes it back
        /// unchanged.
        /// </summary>
        private byte[] _aFormat;
        private byte[] _aData;

        /// <summary>
        /// Used by the + operator to wrap arrays it has already built; the arrays are stored, not
        /// copied.
        /// </summary>
        private WaveFile(byte[] format, byte[] data)
        {
            _aFormat = format;
            _aData = data;
        }

        /// <summary>
        /// Reads a WAVE file, keeping the "fmt " and "data" chunks and skipping any others.
        /// </summary>
        public WaveFile(Stream stream)
        {
            BinaryReader oReader = new BinaryReader(stream);
            if (System.Text.Encoding.ASCII.GetString(oReader.ReadBytes(4)) != "RIFF")
            {
                throw new FormatException("Not a RIFF file");
            }
            // The RIFF size field is skipped; only the chunk sizes drive the reading.
            oReader.ReadInt32();
            if (System.Text.Encoding.ASCII.GetString(oReader.ReadBytes(4)) != "WAVE")
            {
                throw new FormatException("Not a WAVE file");
            }
            // Reading stops once both chunks are seen, so chunks after them are never read. If the
            // stream ends first, the next ReadInt32 throws EndOfStreamException. When a chunk id
            // repeats before the loop ends, the later chunk wins.
            while (_aFormat == null || _aData == null)
            {
                string strChunk = System.Text.Encoding.ASCII.GetString(oReader.ReadBytes(4));
                int iSize = oReader.ReadInt32();
                byte[] aChunk = oReader.ReadBytes(iSize);
                if (aChunk.Length < iSize)
                {
                    throw new EndOfStreamException("WAVE chunk " + strChunk + " is cut short");
                }
                if (strChunk == "fmt ")
                {
                    _aFormat = aChunk;
                }
                else if (strChunk == "data")
                {
                    _aData = aChunk;
                }
                // RIFF pads odd-sized chunks to an even length. The pad byte is read only while a
                // chunk is still missing, so a file whose last chunk lacks its pad byte still
                // loads.
                if ((iSize & 1) == 1 && (_aFormat == null || _aData == null))
                {
                    oReader.ReadByte();
                }
            }
        }

        /// <summary>
        /// The first sound followed by the second, in the first one's format.
        /// </summary>
        public static WaveFile operator +(WaveFile first, WaveFile second)
        {
            // The second sound's format chunk is dropped.
            byte[] aData = new byte[first._aData.Length + second._aData.Length];
            Buffer.BlockCopy(first._aData, 0, aData, 0, first._aData.Length);
            Buffer.BlockCopy(second._aData, 0, aData, first._aData.Length, second._aData.Length);
            return new WaveFile(first._aFormat, aData);
        }

        public void SaveToStream(Stream stream)
        {
            int iPad = _aData.Length & 1;
            BinaryWriter oWriter = new BinaryWriter(stream);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts "WAVE" (4), the two 8-byte chunk headers, both bodies and the
            // pad byte. For example, a 16-byte format and 1001 data bytes give 4+8+16+8+1001+1 =
            // 1038.
            oWriter.Write(4 + 8 + _aFormat.Length + 8 + _aData.Length + iPad);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            oWriter.Write(_aFormat.Length);
            oWriter.Write(_aFormat);
            oWriter.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            oWriter.Write(_aData.Length);
            oWriter.Write(_aData);
            if (iPad == 1)
            {
                oWriter.Write((byte)0);
            }
            // Flushes without closing, so the caller still owns the stream.
            oWriter.Flush();
        }
    }
}
