/*
 * Tests index files kept in a temp folder of their own that Dispose deletes: a B+ tree of byte
 * values with commit, abort and reopen, reuse of the blocks of replaced values, the Paged stream
 * helpers' big-endian format with null and empty values, and a BTree of pages found again after
 * reopening. Keys come from Key, whose fixed width makes ordinal order the same as numeric order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using LANNEVEL.Common.Serialization;
using LANNEVEL.Common.Storage;
using Xunit;

namespace BrariZo.Tests
{
    public class StorageTreeTests : IDisposable
    {
        private readonly string _strFolder = Path.Combine(Path.GetTempPath(), "brarizo-tree-" + Guid.NewGuid().ToString("N"));

        public StorageTreeTests()
        {
            Directory.CreateDirectory(_strFolder);
        }

        public void Dispose()
        {
            Directory.Delete(_strFolder, true);
        }

        /// <summary>
        /// For example 255 becomes "000000ff" and 3000 becomes "00000bb8"; the padding keeps the
        /// strings sorted as the numbers are.
        /// </summary>
        private static string Key(int id)
        {
            // The keys 037 uses: IDs as eight hex digits.
            return id.ToString("x").PadLeft(8, '0');
        }

        [Fact]
        public void BplusTreeKeepsCommittedKeysInOrderAcrossSplitsAndReopen()
        {
            string strTree = Path.Combine(_strFolder, "groups.idx");
            BplusTreeBytes oTree = BplusTreeBytes.Initialize(strTree, strTree + ".data", 8, CultureInfo.InvariantCulture.LCID, 32, 128);
            // Inserted out of order; every seventh value spans several blocks.
            for (int i = 0; i < 3000; i++)
            {
                // 7919 shares no factor with 3000 (7919 mod 3000 = 1919), so i*7919 mod 3000
                // visits 0..2999 once each, and +1 gives IDs 1..3000 in scrambled order; i = 1
                // gives 1920.
                int id = (i * 7919) % 3000 + 1;
                // Multiples of 7 get 300 'v's and the others 3, each followed by the ID's digits.
                oTree[Key(id)] = Encoding.UTF8.GetBytes(new string('v', id % 7 == 0 ? 300 : 3) + id);
            }
            oTree["Header"] = Encoding.UTF8.GetBytes("1:2:3");
            // Removes 1, 4, 7, ..., 2998: 1000 keys. That leaves 2000 IDs plus "Header", the 2001
            // counted below.
            for (int id = 1; id <= 3000; id += 3)
            {
                oTree.RemoveKey(Key(id));
            }
            // Only what precedes Commit survives. The writes to 1 and 2 and the removal of 3 after
            // it are undone by Abort, so 1 stays removed, 2 keeps "vvv2" and 3 is still there
            // after reopening.
            oTree.Commit();
            oTree[Key(1)] = new byte[] { 1 };
            oTree[Key(2)] = new byte[] { 2 };
            oTree.RemoveKey(Key(3));
            oTree.Abort();
            oTree.Shutdown();

            oTree = BplusTreeBytes.ReOpen(strTree, strTree + ".data");
            List<string> oKeys = new List<string>();
            for (string strKey = oTree.FirstKey(); strKey != null; strKey = oTree.NextKey(strKey))
            {
                oKeys.Add(strKey);
            }
            Assert.Equal(2001, oKeys.Count);
            // Key(2) comes first because 1 is removed. "Header" comes last because every hex key
            // starts with '0', which sorts before 'H'.
            Assert.Equal(Key(2), oKeys[0]);
            Assert.Equal("Header", oKeys[2000]);
            for (int i = 1; i < oKeys.Count; i++)
            {
                Assert.True(string.CompareOrdinal(oKeys[i - 1], oKeys[i]) < 0);
            }
            Assert.False(oTree.ContainsKey(Key(1)));
            Assert.Equal("vvv2", Encoding.UTF8.GetString(oTree[Key(2)]));
            // 777 is a multiple of 7, so its long value must read back whole.
            Assert.Equal(new string('v', 300) + "777", Encoding.UTF8.GetString(oTree[Key(777)]));
            Assert.True(oTree.ContainsKey(Key(3)));
            // A scan may start at a key that is not there (037's overview walk does).
            Assert.Equal(Key(5), oTree.NextKey(Key(4)));
            oTree.Shutdown();
        }

        [Fact]
        public void BplusTreeReusesTheBlocksOfReplacedValues()
        {
            string strTree = Path.Combine(_strFolder, "history.idx");
            BplusTreeBytes oTree = BplusTreeBytes.Initialize(strTree, strTree + ".data", 32, CultureInfo.InvariantCulture.LCID, 32, 128);
            for (int round = 0; round < 5; round++)
            {
                for (int id = 0; id < 200; id++)
                {
                    // Every round rewrites all 200 values, one byte longer than in the last round;
                    // without block reuse the data file would grow with each round.
                    oTree[Key(id)] = new byte[200 + round];
                }
                oTree.Commit();
            }
            // The length is read before Shutdown. The bound below works out to 32 + 102,400 =
            // 102,432 bytes.
            long lLength = new FileInfo(strTree + ".data").Length;
            oTree.Shutdown();
            // 200 values of two blocks each, plus the two blocks each that the last round freed.
            Assert.True(lLength <= 32 + 2 * 200 * 2 * 128, "block file grew to " + lLength);
        }

        [Fact]
        public void PagedHelpersReadBackWhatTheyWroteBigEndianWithNulls()
        {
            MemoryStream oStream = new MemoryStream();
            // 258 is 0x00000102, so its bytes in big-endian order are 0, 0, 1, 2, as checked on
            // the first four bytes below.
            Paged.WriteInt(oStream, 258);
            Paged.WriteLong(oStream, -5000000000L);
            Paged.WriteShort(oStream, -2);
            Paged.WriteString(oStream, "grüße");
            // Null is written as something distinct from an empty value, so it reads back as null
            // while the empty array reads back empty.
            Paged.WriteString(oStream, null);
            Paged.WriteBytes(oStream, new byte[] { 9, 8 });
            Paged.WriteBytes(oStream, null);
            Paged.WriteBytes(oStream, new byte[0]);

            byte[] abData = oStream.ToArray();
            Assert.Equal(new byte[] { 0, 0, 1, 2 }, new[] { abData[0], abData[1], abData[2], abData[3] });
            oStream.Position = 0;
            Assert.Equal(258, Paged.ReadInt(oStream));
            Assert.Equal(-5000000000L, Paged.ReadLong(oStream));
            Assert.Equal((short)-2, Paged.ReadShort(oStream));
            Assert.Equal("grüße", Paged.ReadString(oStream));
            Assert.Null(Paged.ReadString(oStream));
            Assert.Equal(new byte[] { 9, 8 }, Paged.ReadBytes(oStream));
            Assert.Null(Paged.ReadBytes(oStream));
            Assert.Empty(Paged.ReadBytes(oStream));
            // The reads end exactly at the end of the stream, so nothing was written that was not
            // read.
            Assert.Equal(oStream.Length, oStream.Position);
        }

        [Fact]
        public void BTreeFindsWhatItAddedAfterReopen()
        {
            FileInfo oFile = new FileInfo(Path.Combine(_strFolder, "old.idx"));
            BTree oTree = new BTree(oFile);
            // Page size and maximum key size are set before Create.
            oTree.PagedFileHeader.PageSize = 128;
            oTree.PagedFileHeader.MaxKeySize = 20;
            oTree.Create();
            Dictionary<string, long> oPages = new Dictionary<string, long>();
            // IDs are added in falling order, and each value is 'x' repeated id % 150 times: 149
            // gives 149 x's, 150 gives an empty string.
            for (int id = 500; id > 0; id--)
            {
                // AddValue returns the page of the new entry; the map lets later lookups by key be
                // checked against it.
                oPages[Key(id)] = oTree.AddValue(new Key(Key(id)), new Value(new string('x', id % 150)));
            }
            oTree.DeleteValue(new Key(Key(10)));
            // Overwrites the value in place through its page; the key of that page stays Key(20),
            // as checked after reopening.
            oTree.WriteValue(oPages[Key(20)], new Value("twenty"));
            oTree.Close();

            oTree = new BTree(oFile);
            Assert.True(oTree.Open());
            // A deleted key is not found: FindValue gives -1 and ReadValue null.
            Assert.Equal(-1, oTree.FindValue(new Key(Key(10))));
            Assert.Null(oTree.ReadValue(new Key(Key(10)), false));
            Assert.Equal(oPages[Key(20)], oTree.FindValue(new Key(Key(20)), false));
            Assert.Equal("twenty", oTree.ReadValue(new Key(Key(20)), false).ToString());
            Assert.Equal(new string('x', 149), oTree.ReadValue(oPages[Key(149)]).ToString());
            Assert.Equal(new Key(Key(20)), oTree.GetPage(oPages[Key(20)]).Key);

            int iCount = 0;
            long lPage;
            Value oKey = new Key("");
            // Starting from an empty key, NextKey walks every key in order and gives its page
            // through lPage; 500 added minus the one deleted gives 499.
            while ((oKey = oTree.NextKey(oKey, out lPage)) != null)
            {
                iCount++;
                Assert.Equal(oPages[oKey.ToString()], lPage);
            }
            Assert.Equal(499, iCount);
            oTree.Close();
        }
    }
}
