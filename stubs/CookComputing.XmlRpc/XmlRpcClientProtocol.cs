// Stand-in for CookComputing.XmlRpc.XmlRpcClientProtocol: the base of a client proxy, which posts
// a methodCall to Url and returns the methodResponse's value.
using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace CookComputing.XmlRpc
{
    public class XmlRpcClientProtocol
    {
        private string _strUrl;
        private ICredentials _oCredentials;

        public string Url
        {
            get { return _strUrl; }
            set { _strUrl = value; }
        }

        public ICredentials Credentials
        {
            get { return _oCredentials; }
            set { _oCredentials = value; }
        }

        /// <summary>
        /// Calls the XML-RPC method named by the XmlRpcMethod of this proxy's .NET method
        /// methodName; a fault is raised as XmlRpcFaultException.
        /// </summary>
        protected object Invoke(string methodName, object[] parameters)
        {
            MethodInfo oMethod = GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            XmlRpcMethodAttribute oAttribute = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(oMethod, typeof(XmlRpcMethodAttribute));
            XmlRpcSerializer oSerializer = new XmlRpcSerializer();

            byte[] aData;
            using (MemoryStream oStream = new MemoryStream())
            {
                oSerializer.SerializeRequest(oStream, oAttribute == null ? methodName : oAttribute.Method, parameters);
                aData = oStream.ToArray();
            }

            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(_strUrl);
            oRequest.Method = "POST";
            oRequest.ContentType = "text/xml";
            oRequest.ContentLength = aData.Length;
            oRequest.Credentials = _oCredentials;
            using (Stream oBody = oRequest.GetRequestStream())
            {
                oBody.Write(aData, 0, aData.Length);
            }
            using (WebResponse oResponse = oRequest.GetResponse())
            using (Stream oBody = oResponse.GetResponseStream())
            {
                return oSerializer.DeserializeResponse(oBody, oMethod.ReturnType);
            }
        }
    }
}
