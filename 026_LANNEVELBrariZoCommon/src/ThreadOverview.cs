/*
 * Summarizes a thread by its first message, its latest reply and its reply count, and converts
 * that summary to and from a length-prefixed byte layout.
 */
using System;
using System.IO;

namespace LANNEVEL.BrariZo.Common
{
    [Serializable]
    public struct ThreadOverview
    {
        public Overview StartMessage;
        public Overview LastReply;
        public int NumReplies;

        public byte[] ToArray()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    byte[] startMessageData = this.StartMessage.ToArray();
                    // The layout is an int32 length and then the bytes of StartMessage, the same
                    // for LastReply, then int32 NumReplies; with 40-byte and 30-byte overviews the
                    // result is 4+40+4+30+4 = 82 bytes.
                    writer.Write((int)startMessageData.Length);
                    writer.Write(startMessageData);

                    byte[] lastReplyData = this.LastReply.ToArray();
                    writer.Write((int)lastReplyData.Length);
                    writer.Write(lastReplyData);

                    writer.Write(this.NumReplies);
                }
                // This runs after the writer is disposed, which flushes it; MemoryStream.ToArray
                // still works on a closed stream.
                return memoryStream.ToArray();
            }
        }
        public static ThreadOverview FromArray(byte[] data)
        {
            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                memoryStream.Position = 0;
                using (BinaryReader reader = new BinaryReader(memoryStream))
                {
                    ThreadOverview newOverview;
                    newOverview.StartMessage = Overview.FromArray(reader.ReadBytes(reader.ReadInt32()));
                    newOverview.LastReply = Overview.FromArray(reader.ReadBytes(reader.ReadInt32()));
                    newOverview.NumReplies = reader.ReadInt32();

                    return newOverview;
                }
            }
        }
    }
}
