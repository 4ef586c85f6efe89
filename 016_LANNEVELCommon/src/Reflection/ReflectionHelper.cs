using System;
using System.Reflection;

namespace LANNEVEL.Common.Reflection
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Finds a public property, else a parameterless public method, of the given name on the
        /// type, its base types and its interfaces. Null when there is none.
        /// </summary>
        public static MemberInfo GetBaseMemberInfo(Type type, string name)
        {
            for (Type oType = type; oType != null; oType = oType.BaseType)
            {
                MemberInfo oMember = GetMemberInfo(oType, name);

                if (oMember != null)
                {
                    return oMember;
                }
            }

            foreach (Type oInterface in type.GetInterfaces())
            {
                MemberInfo oMember = GetMemberInfo(oInterface, name);

                if (oMember != null)
                {
                    return oMember;
                }
            }

            return null;
        }

        private static MemberInfo GetMemberInfo(Type type, string name)
        {
            BindingFlags eFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

            foreach (PropertyInfo oProperty in type.GetProperties(eFlags))
            {
                if (oProperty.Name == name && oProperty.GetIndexParameters().Length == 0)
                {
                    return oProperty;
                }
            }

            return type.GetMethod(name, eFlags, null, Type.EmptyTypes, null);
        }
    }
}
