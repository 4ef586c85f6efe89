using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

using LANNEVEL.Common;
using LANNEVEL.Common.Encoding;

namespace LANNEVEL.BrariZo.Common
{
    /// <summary>
    /// An overview structure (XOVER command), containing important data from an article
    /// </summary>
    [Serializable()]
    public struct Overview
    {
        /// <summary>
        /// The index of the article
        /// </summary>
        public int Index;

        /// <summary>
        /// The Message-ID header
        /// </summary>
        public byte[] MessageID;

        /// <summary>
        /// The Date header
        /// </summary>
        public byte[] Date;

        /// <summary>
        /// The number of lines that the message body has
        /// </summary>
        public int Lines;

        /// <summary>
        /// The number of bytes that the message body has
        /// </summary>
        public int Bytes;

        /// <summary>
        /// The raw form of the From header
        /// </summary>
        public byte[] Author;

        /// <summary>
        /// The raw form of the Subject header
        /// </summary>
        public byte[] Subject;

        /// <summary>
        /// The References header
        /// </summary>
        public byte[] References;

        /// <summary>
        /// Creates an Overview structure from a news article
        /// </summary>
        /// <param name="article"></param>
        public Overview(NewsArticle article)
        {
            // Index starts at zero here; the caller assigns the article's position in a newsgroup
            // afterwards.
            this.Index = 0;
            // Each header stays as raw bytes so that no encoding is applied until the text is
            // displayed or searched.
            this.MessageID = article.GetSingleHeader(Headers.MessageID);
            this.Date = article.GetSingleHeader(Headers.Date);
            this.Lines = article.BodyLines;
            this.Bytes = article.BodyBytes;
            this.Author = article.GetSingleHeader(Headers.From);
            this.Subject = article.GetSingleHeader(Headers.Subject);
            this.References = article.GetSingleHeader(Headers.References);
        }

        /// <summary>
        /// Returns the safe overview data, by removing all garbage characters from it
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] MakeSafeOverviewData(byte[] data)
        {
            // A missing header passes through as null, so callers must still handle null after
            // sanitising.
            if (data == null)
            {
                return null;
            }

            // The list is only allocated once a CR, LF or tab is found, so clean input is returned
            // as the same array with no copy.
            List<byte> result = null;
            for (int i = 0; i < data.Length; i++)
            {
                // CR (13), LF (10) and tab (9) each become a single space, so the length never
                // changes: "a\r\nb" becomes "a  b" with two spaces.
                if (data[i] == (byte)13 || data[i] == (byte)10 || data[i] == (byte)9)
                {
                    if (result == null)
                    {
                        result = new List<byte>();
                        // On the first replacement, every byte before it is copied, because those
                        // bytes were skipped while result was still null.
                        for (int j = 0; j < i; j++)
                        {
                            result.Add(data[j]);
                        }
                    }
                    result.Add(32);
                }
                else if (result != null)
                {
                    result.Add(data[i]);
                }
            }
            if (result == null)
            {
                // No byte needed replacing, so the caller gets back the very array it passed in.
                return data;
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets the string value of a raw header, using the site default encoding
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static string GetHeaderString(byte[] header)
        {
            return GetHeaderString(header, System.Text.Encoding.UTF8, true);
        }

        /// <summary>
        /// Gets the string value of a raw header, using the same encoding as the
        /// newsgroup specified
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        public static string GetHeaderString(byte[] header, string newsgroup, bool unescape)
        {
            System.Text.Encoding unicode = CommonSettings.Current.GetDefaultEncoding(newsgroup);
            return Overview.GetHeaderString(header, unicode, unescape);
        }

        /// <summary>
        /// Gets the string value of a raw header, using the encoding specified
        /// </summary>
        /// <param name="header"></param>
        /// <param name="encoding"></param>
        /// <param name="unescape">If true, then an attempt is made to unescape the text</param>
        /// <returns></returns>
        public static string GetHeaderString(byte[] header, System.Text.Encoding encoding, bool unescape)
        {
            // The unescape step runs after byte decoding, so encoded words are handled on text
            // that is already decoded.
            string value = encoding.GetString(header);
            if (unescape)
            {
                value = MessageEncoder.UnescapeHeader(value, false);
            }
            return value;
        }

        /// <summary>
        /// Serializes the Overview as an array of binary data
        /// </summary>
        /// <returns></returns>
        public byte[] ToArray()
        {
            // Layout: Index, MessageID, Date, Lines, Bytes, Author, Subject, References. FromArray
            // reads in exactly this order, so both methods must change together.
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.Index);
                    Write(writer, this.MessageID);
                    Write(writer, this.Date);
                    writer.Write(this.Lines);
                    writer.Write(this.Bytes);
                    Write(writer, this.Author);
                    Write(writer, this.Subject);
                    Write(writer, this.References);
                }
                // ToArray is called after the writer is disposed; MemoryStream.ToArray still works
                // on a closed stream.
                return stream.ToArray();
            }
        }

        private static void Write(BinaryWriter writer, byte[] data)
        {
            if (data == null)
            {
                // A length of -1 marks null, which keeps null apart from an empty array (length 0)
                // when the data is read back.
                writer.Write(-1);
            }
            else
            {
                // Each field is a 4-byte little-endian length followed by its bytes; a 3-byte
                // subject takes 7 bytes.
                writer.Write(data.Length);
                writer.Write(data);
            }
        }

        private static byte[] Read(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            // This must match the -1 sentinel written by Write, or null fields would come back as
            // read errors.
            if (length == -1)
            {
                return null;
            }
            // If the data is cut short, ReadBytes returns fewer bytes than the length rather than
            // throwing.
            return reader.ReadBytes(length);
        }

        /// <summary>
        /// Deserializes an array of binary data into an Overview object
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Overview FromArray(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Every field is assigned before o is returned, which the compiler requires
                    // for an uninitialised struct local.
                    Overview o;
                    o.Index = reader.ReadInt32();
                    o.MessageID = Read(reader);
                    o.Date = Read(reader);
                    o.Lines = reader.ReadInt32();
                    o.Bytes = reader.ReadInt32();
                    o.Author = Read(reader);
                    o.Subject = Read(reader);
                    o.References = Read(reader);

                    return o;
                }
            }
        }
    }
}
