using System;

namespace LANNEVEL.Common.Collections
{
    /// <summary>
    /// An item of a serialized remote collection: the source object and its property values
    /// </summary>
    public class RemoteData
    {
        private object _oObject;
        private object[] _oData;

        /// <summary>
        /// obj is null unless the collection kept its objects. data holds one value per property,
        /// in the order the properties were passed to the collection.
        /// </summary>
        public RemoteData(object obj, object[] data)
        {
            _oObject = obj;
            _oData = data;
        }

        /// <summary>
        /// The source object, if it was kept
        /// </summary>
        public object Object
        {
            get
            {
                return _oObject;
            }
        }

        /// <summary>
        /// The property values
        /// </summary>
        public object[] Data
        {
            get
            {
                return _oData;
            }
        }
    }
}
