/*
 * Turns a property's get and set accessors into DynamicMethods with the shape (object target,
 * object[] args) returning object. Each is wrapped in an IFastMethodInvoker. Compile emits IL that
 * casts target, unboxes each argument to its parameter type, calls the accessor and boxes the
 * result. A getter returns the value; a setter returns null.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace LANNEVEL.Common.Reflection
{
    /// <summary>
    /// Calls a compiled method on target. Index arguments come first, a value to set comes last.
    /// </summary>
    public interface IFastMethodInvoker
    {
        object Invoke(object target, params object[] args);
    }

    /// <summary>
    /// Compiles a property's getter and setter into dynamic methods, so that reading a property
    /// many times costs far less than PropertyInfo.GetValue.
    /// </summary>
    public static class FastPropertyInvokerFactory
    {
        /// <summary>
        /// Every compiled accessor has this one shape, whatever its property type.
        /// </summary>
        private delegate object Invoker(object target, object[] args);

        private class FastMethodInvoker : IFastMethodInvoker
        {
            private Invoker _oInvoker;

            public FastMethodInvoker(Invoker invoker)
            {
                _oInvoker = invoker;
            }

            public object Invoke(object target, params object[] args)
            {
                return _oInvoker(target, args);
            }
        }

        /// <summary>
        /// setter is null when the property cannot be written.
        /// </summary>
        public static void GetFastPropertyInvokers(PropertyInfo property, out IFastMethodInvoker getter, out IFastMethodInvoker setter)
        {
            // Passing true also returns non-public accessors.
            MethodInfo oGetMethod = property.GetGetMethod(true);
            MethodInfo oSetMethod = property.GetSetMethod(true);

            getter = oGetMethod == null ? null : new FastMethodInvoker(Compile(oGetMethod));
            setter = oSetMethod == null ? null : new FastMethodInvoker(Compile(oSetMethod));
        }

        private static Invoker Compile(MethodInfo method)
        {
            // The last argument, true, skips visibility checks so private accessors can be called.
            // Attaching the method to the declaring type's module gives it access to that module's
            // types.
            DynamicMethod oMethod = new DynamicMethod(method.Name, typeof(object), new Type[] { typeof(object), typeof(object[]) }, method.DeclaringType.Module, true);
            ILGenerator il = oMethod.GetILGenerator();

            if (!method.IsStatic)
            {
                CompilerHelper.LoadParameter(il, 0);
                // A value-type target is unboxed to a pointer into the boxed value, so a setter
                // changes the boxed copy the caller passed in. Static accessors ignore target.
                il.Emit(method.DeclaringType.IsValueType ? OpCodes.Unbox : OpCodes.Castclass, method.DeclaringType);
            }

            ParameterInfo[] oParameters = method.GetParameters();

            for (int i = 0; i < oParameters.Length; i++)
            {
                // Loads args[i] and converts it to the i-th parameter type; for reference types
                // unbox.any acts as a cast. Indexer arguments come first and the value to set
                // comes last, matching the accessor's own parameter order.
                CompilerHelper.LoadParameter(il, 1);
                CompilerHelper.LoadConstant(il, i);
                il.Emit(OpCodes.Ldelem_Ref);
                il.Emit(OpCodes.Unbox_Any, oParameters[i].ParameterType);
            }

            // Value types have no overrides to dispatch to, so they use a direct call; for
            // reference types callvirt also checks that target is not null.
            il.Emit(method.IsVirtual && !method.DeclaringType.IsValueType ? OpCodes.Callvirt : OpCodes.Call, method);

            // A setter returns null; a value-type result is boxed so that it fits the object
            // return type.
            if (method.ReturnType == typeof(void))
            {
                il.Emit(OpCodes.Ldnull);
            }
            else if (method.ReturnType.IsValueType)
            {
                il.Emit(OpCodes.Box, method.ReturnType);
            }

            il.Emit(OpCodes.Ret);

            return (Invoker)oMethod.CreateDelegate(typeof(Invoker));
        }
    }
}
