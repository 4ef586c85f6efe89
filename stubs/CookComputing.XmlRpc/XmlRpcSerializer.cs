// Stand-in for CookComputing.XmlRpc.XmlRpcSerializer: reads a methodCall for a service type and
// writes a methodResponse or a fault, in the XML-RPC wire format.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
    public class XmlRpcSerializer
    {
        private const string DATE_FORMAT = "yyyyMMdd'T'HH':'mm':'ss";

        /// <summary>
        /// Maps the call's method name to the public method of serviceType carrying that
        /// XmlRpcMethod, and converts its params to the method's parameter types.
        /// </summary>
        public XmlRpcRequest DeserializeRequest(Stream stm, Type serviceType)
        {
            XmlDocument oDocument = new XmlDocument();
            oDocument.XmlResolver = null;
            oDocument.Load(stm);
            XmlNode oName = oDocument.SelectSingleNode("/methodCall/methodName");
            string strMethod = (oName == null ? null : oName.InnerText.Trim());

            XmlRpcRequest oRequest = new XmlRpcRequest();
            foreach (MethodInfo oMethod in serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                XmlRpcMethodAttribute oAttribute = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(oMethod, typeof(XmlRpcMethodAttribute));
                if (oAttribute != null && oAttribute.Method == strMethod)
                {
                    oRequest.mi = oMethod;
                    break;
                }
            }
            if (oRequest.mi == null)
            {
                throw new XmlRpcUnsupportedMethodException("unsupported method called: " + strMethod);
            }

            ParameterInfo[] aParameters = oRequest.mi.GetParameters();
            XmlNodeList oValues = oDocument.SelectNodes("/methodCall/params/param/value");
            oRequest.args = new object[oValues.Count];
            for (int i = 0; i < oValues.Count; i++)
            {
                object oValue = ParseValue(oValues[i]);
                oRequest.args[i] = (i < aParameters.Length ? ToType(oValue, aParameters[i].ParameterType) : oValue);
            }
            return oRequest;
        }

        public void SerializeResponse(Stream stm, XmlRpcResponse response)
        {
            XmlTextWriter oWriter = new XmlTextWriter(stm, new UTF8Encoding(false));
            oWriter.WriteStartDocument();
            oWriter.WriteStartElement("methodResponse");
            oWriter.WriteStartElement("params");
            oWriter.WriteStartElement("param");
            WriteValue(oWriter, response.retVal);
            oWriter.WriteEndElement();
            oWriter.WriteEndElement();
            oWriter.WriteEndElement();
            oWriter.Flush();
        }

        public void SerializeFaultResponse(Stream stm, XmlRpcFaultException faultEx)
        {
            XmlRpcStruct oFault = new XmlRpcStruct();
            oFault["faultCode"] = faultEx.FaultCode;
            oFault["faultString"] = faultEx.FaultString;

            XmlTextWriter oWriter = new XmlTextWriter(stm, new UTF8Encoding(false));
            oWriter.WriteStartDocument();
            oWriter.WriteStartElement("methodResponse");
            oWriter.WriteStartElement("fault");
            WriteValue(oWriter, oFault);
            oWriter.WriteEndElement();
            oWriter.WriteEndElement();
            oWriter.Flush();
        }

        /// <summary>
        /// A methodCall for a client: the method name and its params.
        /// </summary>
        internal void SerializeRequest(Stream stm, string method, object[] args)
        {
            XmlTextWriter oWriter = new XmlTextWriter(stm, new UTF8Encoding(false));
            oWriter.WriteStartDocument();
            oWriter.WriteStartElement("methodCall");
            oWriter.WriteElementString("methodName", method);
            oWriter.WriteStartElement("params");
            foreach (object oArg in args)
            {
                oWriter.WriteStartElement("param");
                WriteValue(oWriter, oArg);
                oWriter.WriteEndElement();
            }
            oWriter.WriteEndElement();
            oWriter.WriteEndElement();
            oWriter.Flush();
        }

        /// <summary>
        /// The value of a methodResponse as returnType; a fault is raised as XmlRpcFaultException.
        /// </summary>
        internal object DeserializeResponse(Stream stm, Type returnType)
        {
            XmlDocument oDocument = new XmlDocument();
            oDocument.XmlResolver = null;
            oDocument.Load(stm);
            XmlNode oFault = oDocument.SelectSingleNode("/methodResponse/fault/value");
            if (oFault != null)
            {
                XmlRpcStruct oStruct = ParseValue(oFault) as XmlRpcStruct;
                if (oStruct == null)
                {
                    throw new XmlRpcFaultException(0, "invalid fault response");
                }
                throw new XmlRpcFaultException(Convert.ToInt32(oStruct["faultCode"]), Convert.ToString(oStruct["faultString"]));
            }
            XmlNode oValue = oDocument.SelectSingleNode("/methodResponse/params/param/value");
            if (oValue == null)
            {
                throw new XmlException("response contains no value");
            }
            return ToType(ParseValue(oValue), returnType);
        }

        private static object ParseValue(XmlNode value)
        {
            XmlElement oTyped = null;
            foreach (XmlNode oChild in value.ChildNodes)
            {
                if (oChild.NodeType == XmlNodeType.Element)
                {
                    oTyped = (XmlElement)oChild;
                    break;
                }
            }
            // A value without a type element is a string.
            if (oTyped == null)
            {
                return value.InnerText;
            }
            switch (oTyped.LocalName)
            {
                case "string":
                    return oTyped.InnerText;
                case "i4":
                case "int":
                    return Int32.Parse(oTyped.InnerText.Trim(), CultureInfo.InvariantCulture);
                case "boolean":
                    return oTyped.InnerText.Trim() == "1";
                case "double":
                    return Double.Parse(oTyped.InnerText.Trim(), CultureInfo.InvariantCulture);
                case "dateTime.iso8601":
                    return DateTime.ParseExact(oTyped.InnerText.Trim(), new string[] { DATE_FORMAT, "yyyy'-'MM'-'dd'T'HH':'mm':'ss" },
                        CultureInfo.InvariantCulture, DateTimeStyles.None);
                case "base64":
                    return Convert.FromBase64String(oTyped.InnerText.Trim());
                case "struct":
                    XmlRpcStruct oStruct = new XmlRpcStruct();
                    foreach (XmlNode oMember in oTyped.SelectNodes("member"))
                    {
                        oStruct[oMember.SelectSingleNode("name").InnerText] = ParseValue(oMember.SelectSingleNode("value"));
                    }
                    return oStruct;
                case "array":
                    ArrayList oItems = new ArrayList();
                    foreach (XmlNode oItem in oTyped.SelectNodes("data/value"))
                    {
                        oItems.Add(ParseValue(oItem));
                    }
                    return oItems.ToArray();
                default:
                    throw new XmlException("unknown XML-RPC type " + oTyped.LocalName);
            }
        }

        private static object ToType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsPrimitive || type == typeof(string))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            // A value that is neither already of the target type nor convertible by
            // Convert.ChangeType fails here. For example, a struct fails for a parameter typed as
            // a class, and an array, which ParseValue returns as object[], fails for a string[]
            // parameter. XML-RPC.NET instead maps struct members onto the members of such a type
            // by name and builds typed arrays.
            throw new XmlRpcFaultException(0, "value of type " + value.GetType().Name + " does not convert to " + type.Name);
        }

        /// <summary>
        /// Strings, booleans, numbers, dates, byte arrays, structs (a Hashtable, or the public
        /// fields of any other object) and arrays of these. A null member is left out.
        /// </summary>
        private static void WriteValue(XmlWriter writer, object value)
        {
            writer.WriteStartElement("value");
            if (value == null || value is string)
            {
                writer.WriteElementString("string", (string)value ?? String.Empty);
            }
            else if (value is bool)
            {
                writer.WriteElementString("boolean", (bool)value ? "1" : "0");
            }
            else if (value is int)
            {
                writer.WriteElementString("i4", ((int)value).ToString(CultureInfo.InvariantCulture));
            }
            else if (value is double)
            {
                writer.WriteElementString("double", ((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is DateTime)
            {
                writer.WriteElementString("dateTime.iso8601", ((DateTime)value).ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
            }
            else if (value is byte[])
            {
                writer.WriteElementString("base64", Convert.ToBase64String((byte[])value));
            }
            else if (value is Hashtable)
            {
                writer.WriteStartElement("struct");
                foreach (DictionaryEntry oEntry in (Hashtable)value)
                {
                    WriteMember(writer, oEntry.Key.ToString(), oEntry.Value);
                }
                writer.WriteEndElement();
            }
            else if (value is Array)
            {
                writer.WriteStartElement("array");
                writer.WriteStartElement("data");
                foreach (object oItem in (Array)value)
                {
                    WriteValue(writer, oItem);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            else
            {
                // Every type not matched above lands here and is written as a struct of its public
                // instance fields. A long or a decimal has no public instance fields, so it comes
                // out as an empty struct. XML-RPC.NET does not write such values as structs.
                writer.WriteStartElement("struct");
                foreach (FieldInfo oField in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    WriteMember(writer, oField.Name, oField.GetValue(value));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteMember(XmlWriter writer, string name, object value)
        {
            if (value == null)
            {
                return;
            }
            writer.WriteStartElement("member");
            writer.WriteElementString("name", name);
            WriteValue(writer, value);
            writer.WriteEndElement();
        }
    }
}
