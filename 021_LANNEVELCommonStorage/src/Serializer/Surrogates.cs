using System;
using System.Collections.Generic;
using System.IO;

namespace LANNEVEL.Common.Storage.Serializer
{
    /// <summary>
    /// Writes and reads objects of one registered type; ID names that type in stored data.
    /// </summary>
    public interface ISurrogate
    {
        int ID { get; }

        void Serialize(BinaryWriter writer, object obj);

        object Deserialize(BinaryReader reader);
    }

    /// <summary>The surrogates registered for each type.</summary>
    public static class SurrogateManager
    {
        private static Dictionary<Type, ISurrogate> _oSurrogates = new Dictionary<Type, ISurrogate>();

        public static void RegisterSurrogate(ISurrogate surrogate, Type type)
        {
            lock (_oSurrogates)
            {
                _oSurrogates[type] = surrogate;
            }
        }
    }

    /// <summary>A binary writer that also writes Guids and DateTimes.</summary>
    public class BinaryWriter : System.IO.BinaryWriter
    {
        public BinaryWriter(Stream output)
            : base(output)
        {
        }

        public void Write(Guid value)
        {
            Write(value.ToByteArray());
        }

        public void Write(DateTime value)
        {
            Write(value.ToBinary());
        }
    }

    /// <summary>A binary reader that also reads Guids and DateTimes.</summary>
    public class BinaryReader : System.IO.BinaryReader
    {
        public BinaryReader(Stream input)
            : base(input)
        {
        }

        public Guid ReadGuid()
        {
            return new Guid(ReadBytes(16));
        }

        public DateTime ReadDateTime()
        {
            return DateTime.FromBinary(ReadInt64());
        }
    }
}
