// Stand-in for the CookComputing.XmlRpc types that 025 Blogging names: the method attribute, the
// struct, the request and response, and the fault and unsupported-method exceptions.
using System;
using System.Collections;
using System.Reflection;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// The XML-RPC method name ("blogger.newPost") a .NET method answers to or calls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute
    {
        private readonly string _strMethod;

        public XmlRpcMethodAttribute(string method)
        {
            _strMethod = method;
        }

        public string Method
        {
            get { return _strMethod; }
        }
    }

    /// <summary>
    /// An XML-RPC struct: member names to values.
    /// </summary>
    public class XmlRpcStruct : Hashtable
    {
    }

    /// <summary>
    /// A decoded methodCall: the method it maps to and its arguments.
    /// </summary>
    public class XmlRpcRequest
    {
        public MethodInfo mi;
        public object[] args;
    }

    public class XmlRpcResponse
    {
        private readonly object _oRetVal;

        public XmlRpcResponse(object retVal)
        {
            _oRetVal = retVal;
        }

        public object retVal
        {
            get { return _oRetVal; }
        }
    }

    /// <summary>
    /// A fault: sent by a server as a fault response, raised by a client that receives one.
    /// </summary>
    public class XmlRpcFaultException : ApplicationException
    {
        private readonly int _iFaultCode;
        private readonly string _strFaultString;

        public XmlRpcFaultException(int faultCode, string faultString)
            : base("Server returned a fault exception: [" + faultCode + "] " + faultString)
        {
            _iFaultCode = faultCode;
            _strFaultString = faultString;
        }

        public int FaultCode
        {
            get { return _iFaultCode; }
        }

        public string FaultString
        {
            get { return _strFaultString; }
        }
    }

    /// <summary>
    /// A methodCall names a method the service does not have.
    /// </summary>
    public class XmlRpcUnsupportedMethodException : ApplicationException
    {
        public XmlRpcUnsupportedMethodException(string message)
            : base(message)
        {
        }
    }
}
