/*
 * Resolves a dotted path of properties, fields and methods, such as "Customer.GetAddress().City",
 * against a starting type and presents the whole path as one PropertyInfo. The constructor turns
 * each segment into a member, using what that member yields as the type for the next segment, and
 * records the first and last members. DeclaringType and ReflectedType come from the first member,
 * while Name, attributes, PropertyType and accessor queries come from the last. GetValue walks
 * every member from the given object; SetValue walks all but the last and then sets the last,
 * which must be a property.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.Common.Reflection
{
    /// <summary>
    /// Navigates a property or field. This class is also a PropertyInfo, so it can be used wherever PropertyInfo is required.
    /// </summary>
	public class NestedPropertyInfo : PropertyInfo
	{
		/// <summary>
		/// Members in path order, one per segment; every GetValue and SetValue walks this array.
		/// </summary>
		private MemberInfo[] _oProperties;
        /// <summary>
        /// Endpoints of the path; with a single segment both hold the same member.
        /// </summary>
        private MemberInfo _oFirstProperty, _oLastProperty;

		/// <summary>
		/// The path is resolved against the runtime type of obj, not against a declared type.
		/// </summary>
		public NestedPropertyInfo(object obj, string property) : this(obj.GetType(), property) {}

		/// <summary>
		/// Example: for "Customer.GetAddress().City", Customer is resolved on the given type,
		/// GetAddress on Customer's type, and City on the return type of GetAddress.
		/// </summary>
		public NestedPropertyInfo(Type type, string property)
		{
            // generates an array of MemberInfo for each property in the tree, ending with the last property.
            string[] vsProperties = property.Split('.');
            ArrayList oPropertiesTree = new ArrayList();

            foreach (string sProperty in vsProperties)
            {
                string sPropertyName;

                // A trailing "()" only marks a call and is removed before lookup; no arguments are
                // parsed.
                if (sProperty.EndsWith("()"))
                {
                    sPropertyName = sProperty.Substring(0, sProperty.Length - 2);
                }
                else
                {
                    sPropertyName = sProperty;
                }

                // The lookup uses the type produced by the previous segment, starting from the
                // given type.
                MemberInfo oProperty = ReflectionHelper.GetBaseMemberInfo(type, sPropertyName);

                oPropertiesTree.Add(oProperty);

                // The next segment's type comes from what this member yields; any member that is
                // neither a property nor a field is cast to MethodInfo, so another kind of member
                // fails at that cast.
                if (oProperty.MemberType == MemberTypes.Property)
                {
                    type = ((PropertyInfo)oProperty).PropertyType;
                }
                else if (oProperty.MemberType == MemberTypes.Field)
                {
                    type = ((FieldInfo)oProperty).FieldType;
                }
                else
                {
                    type = ((MethodInfo)oProperty).ReturnType;
                }

                // Only the first segment sets the first member.
                if (_oFirstProperty == null)
                {
                    _oFirstProperty = oProperty;
                }

                _oLastProperty = oProperty;
            }

            _oProperties = (MemberInfo[])oPropertiesTree.ToArray(typeof(MemberInfo));
        }

        #region MemberInfo overrides

        /// <summary>
        /// Comes from the first member of the path, not from the last.
        /// </summary>
        public override Type DeclaringType
        {
            get
            {
                return _oFirstProperty.DeclaringType;
            }
        }

        /// <summary>
        /// Attribute queries look only at the final member, not at those along the path.
        /// </summary>
        public override object[] GetCustomAttributes(bool inherit)
        {
            return _oLastProperty.GetCustomAttributes(inherit);
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return _oLastProperty.GetCustomAttributes(attributeType, inherit);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return _oLastProperty.IsDefined(attributeType, inherit);
        }

        /// <summary>
        /// Only the last segment's name is returned; for "Customer.City" that is "City".
        /// </summary>
        public override string Name
        {
            get
            {
                return _oLastProperty.Name;
            }
        }

        public override Type ReflectedType
        {
            get
            {
                return _oFirstProperty.ReflectedType;
            }
        }

        #endregion

        #region PropertyInfo members

        /// <summary>
        /// This and the accessor methods below work only when the path ends in a property; a field
        /// or method at the end makes them throw NotSupportedException.
        /// </summary>
        public override PropertyAttributes Attributes
        {
            get
            {
                if (_oLastProperty.MemberType == MemberTypes.Property)
                {
                    return ((PropertyInfo)_oLastProperty).Attributes;
                }

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A field is always readable, a property follows its own CanRead, and a method counts as
        /// readable when it returns a value; the members before the last are not consulted.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                switch (_oLastProperty.MemberType)
                {
                    case MemberTypes.Field:
                        return true;

                    case MemberTypes.Property:
                        return ((PropertyInfo)_oLastProperty).CanRead;

                    case MemberTypes.Method:
                        return ((MethodInfo)_oLastProperty).ReturnType != typeof(void);
                }

                return false;
            }
        }

        /// <summary>
        /// A field counts as writable, a property follows its own CanWrite, and a method never
        /// does.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                switch (_oLastProperty.MemberType)
                {
                    case MemberTypes.Field:
                        return true;

                    case MemberTypes.Property:
                        return ((PropertyInfo)_oLastProperty).CanWrite;
                }

                return false;
            }
        }

        public override MethodInfo[] GetAccessors(bool nonPublic)
        {
            if (_oLastProperty.MemberType == MemberTypes.Property)
            {
                return ((PropertyInfo)_oLastProperty).GetAccessors(nonPublic);
            }

            throw new NotSupportedException();
        }

        public override MethodInfo GetGetMethod(bool nonPublic)
        {
            if (_oLastProperty.MemberType == MemberTypes.Property)
            {
                return ((PropertyInfo)_oLastProperty).GetGetMethod(nonPublic);
            }

            throw new NotSupportedException();
        }

        public override ParameterInfo[] GetIndexParameters()
        {
            if (_oLastProperty.MemberType == MemberTypes.Property)
            {
                return ((PropertyInfo)_oLastProperty).GetIndexParameters();
            }

            throw new NotSupportedException();
        }

        public override MethodInfo GetSetMethod(bool nonPublic)
        {
            if (_oLastProperty.MemberType == MemberTypes.Property)
            {
                return ((PropertyInfo)_oLastProperty).GetSetMethod(nonPublic);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// The type the last member yields, which is what GetValue returns.
        /// </summary>
        public override Type PropertyType
        {
            get
            {
                switch (_oLastProperty.MemberType)
                {
                    case MemberTypes.Field:
                        return ((FieldInfo)_oLastProperty).FieldType;

                    case MemberTypes.Property:
                        return ((PropertyInfo)_oLastProperty).PropertyType;

                    case MemberTypes.Method:
                        return ((MethodInfo)_oLastProperty).ReturnType;
                }

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Walks the chain from obj, passing each result to the next member. A null anywhere, obj
        /// included, ends the walk with null rather than an exception. The index argument is
        /// ignored: every property is read with no index and every method is called with no
        /// arguments.
        /// </summary>
        public override object GetValue(object obj, object[] index)
        {
            object o = obj;

            foreach (MemberInfo oProperty in _oProperties)
            {
                if (o == null)
                {
                    return null;
                }
                
                switch (oProperty.MemberType)
                {
                    case MemberTypes.Field:
                        o = ((FieldInfo)oProperty).GetValue(o);
                        break;

                    case MemberTypes.Property:
                        o = ((PropertyInfo)oProperty).GetValue(o, null);
                        break;

                    case MemberTypes.Method:
                        o = ((MethodInfo)oProperty).Invoke(o, null);
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            return o;
        }

        /// <summary>
        /// Same walk as the shorter overload, but invokeAttr, binder, index and culture go only to
        /// the final property; the members before it are read plainly.
        /// </summary>
        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            object o = obj;

            foreach (MemberInfo oProperty in _oProperties)
            {
                if (o == null)
                {
                    return null;
                }
                
                switch (oProperty.MemberType)
                {
                    case MemberTypes.Field:
                        o = ((FieldInfo)oProperty).GetValue(o);
                        break;

                    case MemberTypes.Property:
                        if (oProperty == _oLastProperty)
                        {
                            o = ((PropertyInfo)oProperty).GetValue(o, invokeAttr, binder, index, culture);
                        }
                        else
                        {
                            o = ((PropertyInfo)oProperty).GetValue(o, null);
                        }
                        break;

                    case MemberTypes.Method:
                        o = ((MethodInfo)oProperty).Invoke(o, null);
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            return o;
        }

        /// <summary>
        /// Walks every member before the last to reach the object that owns it, then sets the last
        /// property on that object with the given index.
        /// </summary>
        public override void SetValue(object obj, object value, object[] index)
        {
            // Only a property at the end can be set; a field or method there throws before
            // anything is read.
            if (_oLastProperty.MemberType != MemberTypes.Property)
            {
                throw new NotSupportedException();
            }

            object o = obj;
            foreach (MemberInfo oProperty in _oProperties)
            {
                // The walk stops at the last member, so it is set but never read.
                if (oProperty == _oLastProperty)
                {
                    break;
                }
                
                switch (oProperty.MemberType)
                {
                    case MemberTypes.Field:
                        o = ((FieldInfo)oProperty).GetValue(o);
                        break;

                    case MemberTypes.Property:
                        o = ((PropertyInfo)oProperty).GetValue(o, null);
                        break;

                    case MemberTypes.Method:
                        o = ((MethodInfo)oProperty).Invoke(o, null);
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            ((PropertyInfo)_oLastProperty).SetValue(o, value, index);
        }

        /// <summary>
        /// Same walk as the three-argument SetValue; the binding arguments apply only to the final
        /// set.
        /// </summary>
        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            if (_oLastProperty.MemberType != MemberTypes.Property)
            {
                throw new NotSupportedException();
            }

            object o = obj;
            foreach (MemberInfo oProperty in _oProperties)
            {
                if (oProperty == _oLastProperty)
                {
                    break;
                }
                
                switch (oProperty.MemberType)
                {
                    case MemberTypes.Field:
                        o = ((FieldInfo)oProperty).GetValue(o);
                        break;

                    case MemberTypes.Property:
                        o = ((PropertyInfo)oProperty).GetValue(o, null);
                        break;

                    case MemberTypes.Method:
                        o = ((MethodInfo)oProperty).Invoke(o, null);
                        break;

                    default:
                        throw new NotSupportedException();
                }
            }

            ((PropertyInfo)_oLastProperty).SetValue(o, value, invokeAttr, binder, index, culture);
        }

        #endregion
    }
}
