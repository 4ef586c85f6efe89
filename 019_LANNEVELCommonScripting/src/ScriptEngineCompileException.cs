/*
 * Reports a CodeDom compiler error as a serializable ApplicationException whose message is that
 * error's ToString text.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace LANNEVEL.Common.Scripting
{
    [Serializable]
    public class ScriptEngineCompileException : ApplicationException
    {
        public ScriptEngineCompileException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// A null error throws NullReferenceException while building the message.
        /// </summary>
        public ScriptEngineCompileException(CompilerError error) : base(error.ToString()) { }
    }
}
