/*
 * Packs chosen property values of a list into compact binary blocks of at most 1000 items and
 * reads them back as RemoteData items. The constructor writes each item's values in property
 * order, each preceded by a null flag. It then builds the block for the remaining items at once
 * and links it through a NextBlockReference. Because that link is a MarshalByRefObject, a remoting
 * copy of a block carries only a proxy to the next block, not its data. The nested enumerator
 * decodes one block's bytes at a time and follows the links when a block runs out, keeping the
 * links it still needs alive with a ClientSponsor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Text;

namespace LANNEVEL.Common.Collections
{
    /// <summary>
    /// Serializes the collection as a memory stream of bytes
    /// </summary>
    [Serializable]
    public sealed class SerializedRemoteCollection : IEnumerable
    {
        /// <summary>
        /// With no properties the enumerator stops at once, so Empty yields no items; being static,
        /// it is built only once and shared.
        /// </summary>
        public static readonly SerializedRemoteCollection Empty = new SerializedRemoteCollection(new object[0], new PropertyInfo[0], false);

        /// <summary>
        /// Items of this block in source order, or null when objects are not kept; when present,
        /// their count sets how many items the enumerator reads from this block.
        /// </summary>
        private object[] _oObjects;
        /// <summary>
        /// Declared property types, one per value written for each item; the reader needs them to
        /// decode each value, so they travel with every block.
        /// </summary>
        private Type[] _oTypes;
        /// <summary>
        /// Encoded values of this block only: for each item, the property values in order, each a
        /// one-byte null flag followed, when not null, by the value itself.
        /// </summary>
        private byte[] _oData;
        /// <summary>
        /// Link to the block holding the following 1000 items, or null in the last block.
        /// </summary>
        private NextBlockReference _oNextBlock;

        /// <summary>
        /// Starts at index 0 and builds the whole chain of blocks before returning.
        /// </summary>
        public SerializedRemoteCollection(IList source, PropertyInfo[] properties, bool keepObjects) : this(source, 0, properties, keepObjects)
        {
        }

        /// <summary>
        /// Encodes the items from start to start+999 and recurses for the rest. Example: 2500 items
        /// give blocks for 0–999, 1000–1999 and 2000–2499; the third sees 3000, which is not below
        /// 2500, and ends the chain. Each link is one nested constructor call.
        /// </summary>
        private SerializedRemoteCollection(IList source, int start, PropertyInfo[] properties, bool keepObjects)
        {
            ArrayList oObjects = null;
            if (keepObjects)
            {
                oObjects = new ArrayList();
            }

            _oTypes = new Type[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                _oTypes[i] = properties[i].PropertyType;
            }

            // Writer and reader both use UTF8; chars and strings are encoded with it and their
            // byte lengths depend on it, so both sides must keep the same encoding.
            using (MemoryStream oMemoryStream = new MemoryStream())
            using (BinaryWriter oWriter = new BinaryWriter(oMemoryStream, System.Text.Encoding.UTF8))
            {
                // The second bound caps the block at 1000 items; for an empty source nothing is
                // written.
                for (int i = start; i < source.Count && i < start + 1000; i++)
                {
                    object oObj = source[i];
                    if (keepObjects)
                    {
                        oObjects.Add(oObj);
                    }

                    for (int j = 0; j < properties.Length; j++)
                    {
                        PropertyInfo oProperty = properties[j];

                        // Each property is read with no index arguments.
                        object oValue = oProperty.GetValue(oObj, null);

                        // The flag comes first for every value, and the reader reads it before
                        // deciding whether a payload follows.
                        oWriter.Write(oValue == null);

                        if (oValue != null)
                        {
                            Type oPropertyType = _oTypes[j];

                            // Enums are written as their underlying integer type, and the reader
                            // turns them back into the enum.
                            if (oPropertyType.IsEnum)
                            {
                                oPropertyType = Enum.GetUnderlyingType(oPropertyType);
                            }

                            // The declared type, not the runtime type of the value, picks the
                            // encoding, matched by full name; the reader uses the same table, so
                            // any case added here must be added there in the same form.
                            switch (oPropertyType.ToString())
                            {
                                case "System.Boolean":
                                    oWriter.Write((bool)oValue);
                                    break;

                                case "System.Byte":
                                    oWriter.Write((byte)oValue);
                                    break;

                                // Arrays are prefixed with an Int32 length so the reader knows how
                                // many bytes or chars to take.
                                case "System.Byte[]":
                                    oWriter.Write(((byte[])oValue).Length);
                                    oWriter.Write((byte[])oValue);
                                    break;

                                case "System.Char":
                                    oWriter.Write((char)oValue);
                                    break;

                                case "System.Char[]":
                                    oWriter.Write(((char[])oValue).Length);
                                    oWriter.Write((char[])oValue);
                                    break;

                                case "System.Decimal":
                                    oWriter.Write((decimal)oValue);
                                    break;

                                case "System.Double":
                                    oWriter.Write((double)oValue);
                                    break;

                                case "System.Int16":
                                    oWriter.Write((short)oValue);
                                    break;

                                case "System.Int32":
                                    oWriter.Write((int)oValue);
                                    break;

                                case "System.Int64":
                                    oWriter.Write((long)oValue);
                                    break;

                                case "System.SByte":
                                    oWriter.Write((sbyte)oValue);
                                    break;

                                case "System.Single":
                                    oWriter.Write((float)oValue);
                                    break;

                                // BinaryWriter prefixes strings with their encoded length, so no
                                // separate length is written.
                                case "System.String":
                                    oWriter.Write((string)oValue);
                                    break;

                                case "System.UInt16":
                                    oWriter.Write((ushort)oValue);
                                    break;

                                case "System.UInt32":
                                    oWriter.Write((uint)oValue);
                                    break;

                                case "System.UInt64":
                                    oWriter.Write((ulong)oValue);
                                    break;

                                // Written as text in the sortable "s" pattern, which carries whole
                                // seconds; the reader parses it with the same pattern.
                                case "System.DateTime":
                                    oWriter.Write(((DateTime)oValue).ToString("s", CultureInfo.InvariantCulture));
                                    break;

                                // Any other type, nullable wrappers and classes included, is
                                // written as its ToString text and comes back as a string, not as
                                // the original type.
                                default:
                                    oWriter.Write(oValue.ToString());
                                    break;
                            }
                        }
                    }
                }

                // ToArray copies the bytes out before the stream is disposed.
                _oData = oMemoryStream.ToArray();
            }

            if (keepObjects)
            {
                _oObjects = oObjects.ToArray();
            }

            // The rest of the list is encoded now, not on demand, so the source is read in full
            // before the public constructor returns.
            int iNextBlock = start + 1000;
            if (iNextBlock < source.Count)
            {
                SerializedRemoteCollection oNextBlock = new SerializedRemoteCollection(source, iNextBlock, properties, keepObjects);
                _oNextBlock = new NextBlockReference(oNextBlock);
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Each call gets its own enumerator, with its own stream and sponsor.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new SerializedRemoteCollectionEnumerator(this);
        }

        #endregion

        /// <summary>
        /// Walks the chain one block at a time: _oSource is the block being read, _oOriginalSource
        /// is the first block, and the stream always wraps _oSource's bytes.
        /// </summary>
        private class SerializedRemoteCollectionEnumerator : IEnumerator
        {
            private SerializedRemoteCollection _oSource,
                                               _oOriginalSource;
            /// <summary>
            /// Position in the current block's _oObjects; used only when objects are kept.
            /// </summary>
            int _iObjectIndex;
            private MemoryStream _oStream;
            private BinaryReader _oReader;
            /// <summary>
            /// Last decoded item, returned by Current; null before the first successful MoveNext.
            /// </summary>
            private RemoteData _oData;
            /// <summary>
            /// Extends the leases of the registered block links by ten seconds when the remoting
            /// lease manager asks, so the links stay reachable while enumeration runs.
            /// </summary>
            private ClientSponsor _oSponsor;

            public SerializedRemoteCollectionEnumerator(SerializedRemoteCollection source)
            {
                _oSponsor = new ClientSponsor(TimeSpan.FromSeconds(10));
                _oOriginalSource = source;
                
                // Reset opens the first block's stream and registers its link.
                Reset();
            }

            ~SerializedRemoteCollectionEnumerator()
            {
                // Drops every registration once the enumerator is no longer reachable.
                try
                {
                    _oSponsor.Close();
                }
                catch (Exception)
                {
                }
            }

            #region IEnumerator Members

            /// <summary>
            /// Returns to the first block, so the next MoveNext yields its first item again.
            /// </summary>
            public void Reset()
            {
                _oSource = _oOriginalSource;
                ResetStream();
            }

            /// <summary>
            /// Closes the current stream and drops every sponsor registration, then registers the
            /// first block's link again so that it stays renewed; ResetStream adds the current
            /// block's link after this.
            /// </summary>
            private void CloseStream()
            {
                if (_oReader != null)
                {
                    _oReader.Close();
                }
                if (_oStream != null)
                {
                    _oStream.Close();
                }

                _oSponsor.Close();

                if (_oOriginalSource._oNextBlock != null)
                {
                    _oSponsor.Register(_oOriginalSource._oNextBlock);
                }
            }

            /// <summary>
            /// Opens a new reader over _oSource's bytes and restarts the object index. Afterwards
            /// the sponsor holds the first block's link and, when a later block is current, that
            /// block's link too; links of other blocks are no longer renewed.
            /// </summary>
            private void ResetStream()
            {
                CloseStream();

                // The first block's link is already registered by CloseStream, so it is not
                // registered twice.
                if (_oSource != _oOriginalSource && _oSource._oNextBlock != null)
                {
                    _oSponsor.Register(_oSource._oNextBlock);
                }

                _iObjectIndex = 0;
                
                _oStream = new MemoryStream(_oSource._oData);
                _oReader = new BinaryReader(_oStream, System.Text.Encoding.UTF8);
            }

            /// <summary>
            /// Stays the same RemoteData until the next successful MoveNext; with no properties it
            /// is always null.
            /// </summary>
            public object Current
            {
                get 
                {
                    if (_oSource._oTypes.Length == 0)
                    {
                        return null;
                    }

                    return _oData;
                }
            }

            /// <summary>
            /// Tries the current block first; when that block is used up, it moves to the linked
            /// block and reads its first item. A next block always has at least one item, since one
            /// is built only when its start is below the source count, so one step down the chain
            /// is enough.
            /// </summary>
            public bool MoveNext()
            {
                if (_oSource._oTypes.Length == 0)
                {
                    // no current value
                    return false;
                }

                if (MoveNextInternal())
                {
                    return true;
                }

                if (_oSource._oNextBlock != null)
                {
                    // NextBlock is read through the link, which may be a remote proxy; the block
                    // it returns replaces the current one.
                    _oSource = _oSource._oNextBlock.NextBlock;
                    ResetStream();

                    return MoveNextInternal();
                }

                return false;
            }

            /// <summary>
            /// Decodes one item at the current position into a new RemoteData. The block ends when
            /// the kept objects run out or when no bytes are left at the start of a value; a stream
            /// that ends inside a value raises EndOfStreamException, which is also treated as the
            /// end.
            /// </summary>
            private bool MoveNextInternal()
            {
                object oObject = null;
                
                if (_oSource._oObjects != null)
                {
                    // With kept objects the item count comes from the array, and the stream is
                    // left open here.
                    if (_iObjectIndex == _oSource._oObjects.Length)
                    {
                        return false;
                    }
                    
                    oObject = _oSource._oObjects[_iObjectIndex];
                    _iObjectIndex++;
                }

                object[] aoData = new object[_oSource._oTypes.Length];

                try
                {
                    for (int i = 0; i < aoData.Length; i++)
                    {
                        // Without kept objects this is the end-of-block test; it runs before every
                        // value, so a block that ends between values also ends the item.
                        if (_oReader.BaseStream.Position == _oReader.BaseStream.Length)
                        {
                            CloseStream();
                            return false;
                        }

                        Type oPropertyType = _oSource._oTypes[i];

                        bool bIsNull = _oReader.ReadBoolean();

                        if (bIsNull)
                        {
                            aoData[i] = null;
                        }
                        else
                        {
                            // The declared type is kept so that an enum value read as its
                            // underlying integer can be converted back below.
                            Type oPropertyTypeBefore = oPropertyType;

                            if (oPropertyType.IsEnum)
                            {
                                oPropertyType = Enum.GetUnderlyingType(oPropertyType);
                            }

                            switch (oPropertyType.ToString())
                            {
                                case "System.Boolean":
                                    aoData[i] = _oReader.ReadBoolean();
                                    break;

                                case "System.Byte":
                                    aoData[i] = _oReader.ReadByte();
                                    break;

                                case "System.Byte[]":
                                    // The Int32 length written by the constructor is read first
                                    // and used as the count.
                                    aoData[i] = _oReader.ReadBytes(_oReader.ReadInt32());
                                    break;

                                case "System.Char":
                                    aoData[i] = _oReader.ReadChar();
                                    break;

                                case "System.Char[]":
                                    aoData[i] = _oReader.ReadChars(_oReader.ReadInt32());
                                    break;

                                case "System.Decimal":
                                    aoData[i] = _oReader.ReadDecimal();
                                    break;

                                case "System.Double":
                                    aoData[i] = _oReader.ReadDouble();
                                    break;

                                case "System.Int16":
                                    aoData[i] = _oReader.ReadInt16();
                                    break;

                                case "System.Int32":
                                    aoData[i] = _oReader.ReadInt32();
                                    break;

                                case "System.Int64":
                                    aoData[i] = _oReader.ReadInt64();
                                    break;

                                case "System.SByte":
                                    aoData[i] = _oReader.ReadSByte();
                                    break;

                                case "System.Single":
                                    aoData[i] = _oReader.ReadSingle();
                                    break;

                                case "System.String":
                                    aoData[i] = _oReader.ReadString();
                                    break;

                                case "System.UInt16":
                                    aoData[i] = _oReader.ReadUInt16();
                                    break;

                                case "System.UInt32":
                                    aoData[i] = _oReader.ReadUInt32();
                                    break;

                                case "System.UInt64":
                                    aoData[i] = _oReader.ReadUInt64();
                                    break;

                                case "System.DateTime":
                                    aoData[i] = DateTime.ParseExact(_oReader.ReadString(), "s", CultureInfo.InvariantCulture);
                                    break;

                                default:
                                    // Types outside the table were written as ToString text, so
                                    // they are read back as strings.
                                    aoData[i] = _oReader.ReadString();
                                    break;
                            }

                            // Only enums change type above. Example: an Int32-based enum holding 2
                            // is read as the int 2 and becomes that enum's value 2 again.
                            if (oPropertyType != oPropertyTypeBefore)
                            {
                                aoData[i] = Enum.ToObject(oPropertyTypeBefore, aoData[i]);
                            }
                        }
                    }

                    // The item replaces the previous one only after all its values have decoded,
                    // so a failed read leaves Current on the previous item.
                    _oData = new RemoteData(oObject, aoData);
                }
                catch (EndOfStreamException)
                {
                    // deserialization failed

                    CloseStream();
                    return false;
                }

                return true;
            }

            #endregion
        }
    }
}
