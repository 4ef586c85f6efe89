/*
 * Reads every public readable, non-indexed property of the concrete subclass into a dictionary of
 * name to value, using invokers cached per type. The first Serialize call for a type builds that
 * type's invoker map under a lock, and later calls for the same type reuse it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LANNEVEL.Common.Reflection
{
    /// <summary>
    /// Allows an object to be serialized as a dictionary of its readable, non-indexed property values.
    /// </summary>
    public abstract class SerializableObject : MarshalByRefObject
    {
        static SerializableObject()
        {
            _oTypeToProperties = new Dictionary<Type, IDictionary<string, IFastMethodInvoker>>();
        }

        /// <summary>
        /// Maps each concrete type to its map of property name to getter; shared by all instances
        /// and guarded by locking on the dictionary itself.
        /// </summary>
        private static IDictionary<Type, IDictionary<string, IFastMethodInvoker>> _oTypeToProperties;

        public IDictionary<string, object> Serialize()
        {
            Type oType = GetType();

            IDictionary<string, IFastMethodInvoker> oPropertyToValue;

            lock (_oTypeToProperties)
            {
                if (!_oTypeToProperties.TryGetValue(oType, out oPropertyToValue))
                {
                    oPropertyToValue = new Dictionary<string, IFastMethodInvoker>();

                    foreach (PropertyInfo oProperty in oType.GetProperties())
                    {
                        // The parameter check drops indexers, which a call with no arguments could
                        // not read.
                        if (oProperty.CanRead && oProperty.GetGetMethod().GetParameters().Length == 0)
                        {
                            IFastMethodInvoker oValueReader, oValueWriter;
                            // Only the reader is kept; the writer is discarded.
                            FastPropertyInvokerFactory.GetFastPropertyInvokers(oProperty, out oValueReader, out oValueWriter);

                            oPropertyToValue.Add(oProperty.Name, oValueReader);
                        }
                    }

                    _oTypeToProperties.Add(oType, oPropertyToValue);
                }
            }

            // A new dictionary on each call, filled outside the lock: the cached map is complete
            // before it is added and is not changed afterwards.
            IDictionary<string, object> dStrings = new Dictionary<string, object>();

            foreach (KeyValuePair<string, IFastMethodInvoker> oPair in oPropertyToValue)
            {
                dStrings[oPair.Key] = oPair.Value.Invoke(this, null);
            }

            return dStrings;
        }
    }
}
