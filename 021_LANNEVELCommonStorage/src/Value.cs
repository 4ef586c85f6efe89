using System.IO;

namespace LANNEVEL.Common.Storage
{
    /// <summary>
    /// A byte string stored in a paged file. Built from text it holds the UTF-8 bytes, and
    /// ToString gives the text back; two values are equal when their bytes are.
    /// </summary>
    public class Value
    {
        private byte[] _abData;

        public Value(string value)
            : this(System.Text.Encoding.UTF8.GetBytes(value))
        {
        }

        public Value(byte[] data)
        {
            _abData = data;
        }

        public byte[] Data
        {
            get { return _abData; }
        }

        public int Length
        {
            get { return _abData.Length; }
        }

        public void StreamTo(Stream stream)
        {
            stream.Write(_abData, 0, _abData.Length);
        }

        public override string ToString()
        {
            return System.Text.Encoding.UTF8.GetString(_abData);
        }

        public override bool Equals(object obj)
        {
            Value oOther = obj as Value;
            return oOther != null && BTree.Compare(_abData, oOther._abData) == 0;
        }

        public override int GetHashCode()
        {
            int iHash = _abData.Length;
            foreach (byte b in _abData)
            {
                iHash = iHash * 31 + b;
            }
            return iHash;
        }
    }

    /// <summary>
    /// The value a B-tree record is found by.
    /// </summary>
    public class Key : Value
    {
        public Key(string key)
            : base(key)
        {
        }

        public Key(byte[] key)
            : base(key)
        {
        }
    }
}
