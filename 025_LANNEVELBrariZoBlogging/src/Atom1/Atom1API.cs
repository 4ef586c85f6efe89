/*
 * SOAP client proxy built on SoapHttpClientProtocol that sends Atom 1.0 entries to an Atom API web
 * service through PUT, POST and DELETE operations. Each operation has a blocking form and a
 * Begin/End pair for asynchronous calls. Every operation sends SecurityValue as a Security SOAP
 * header carrying a username token, so a caller sets SecurityValue, and Url when needed, before
 * calling. The other types here define that header and the entry, content and generator shapes the
 * proxy serializes.
 */
namespace LANNEVEL.BrariZo.Blogging.Atom1 {
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System;
	using System.Web.Services.Protocols;
	using System.Web.Services;
	
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="AtomAPISoap", Namespace="http://schemas.xmlsoap.org/wsdl/http/")]
	public class AtomAPI : System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		/// <summary>
		/// Bound to every operation through SoapHeaderAttribute and sent as the Security header.
		/// </summary>
		public Security SecurityValue;

		public AtomAPI() {
			// Default endpoint, used until Url is set to another address.
			this.Url = "http://localhost/AtomApi.asmx";
		}
		
		/// <summary>
		/// Bare style sends the entry itself as the body element, named PUT in the wsdl/http
		/// namespace, with no wrapper. The empty reply is discarded.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.xmlsoap.org/wsdl/http/PUT", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("SecurityValue")]
		public void PUT([System.Xml.Serialization.XmlElementAttribute("PUT", Namespace="http://schemas.xmlsoap.org/wsdl/http/")] entryType PUT1) {
			object[] results = this.Invoke("PUT", new object[] {
						PUT1});
		}
		
		public System.IAsyncResult BeginPUT(entryType PUT1, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("PUT", new object[] {
						PUT1}, callback, asyncState);
		}
		
		public void EndPUT(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.xmlsoap.org/wsdl/http/DELETE", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("SecurityValue")]
		public void DELETE() {
			// DELETE sends no body parameters, so only the Security header goes with the request.
			object[] results = this.Invoke("DELETE", new object[0]);
		}
		
		public System.IAsyncResult BeginDELETE(System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("DELETE", new object[0], callback, asyncState);
		}
		
		public void EndDELETE(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}

		/// <summary>
		/// Wrapped style wraps the call in a POST element in the wsdl/http namespace, while the
		/// entry child inside it is in the Atom namespace.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.xmlsoap.org/wsdl/http/POST", RequestNamespace="http://schemas.xmlsoap.org/wsdl/http/", ResponseNamespace="http://schemas.xmlsoap.org/wsdl/http/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("SecurityValue")]
		public void POST([System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.w3.org/2005/Atom")] ref entryType entry) {
			object[] results = this.Invoke("POST", new object[] {
						entry});
			// The entry the service returns replaces the caller's reference, so whatever the
			// server changed comes back through the ref parameter.
			entry = ((entryType)(results[0]));
		}
		
		public System.IAsyncResult BeginPOST(entryType entry, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("POST", new object[] {
						entry}, callback, asyncState);
		}
		
		/// <summary>
		/// Completes a BeginPOST call and hands the returned entry back through the out parameter,
		/// just as POST does with its ref parameter.
		/// </summary>
		public void EndPOST(System.IAsyncResult asyncResult, out entryType entry) {
			object[] results = this.EndInvoke(asyncResult);
			entry = ((entryType)(results[0]));
		}
	}

	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/secext", IsNullable=false)]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/secext")]
	public class Security : System.Web.Services.Protocols.SoapHeader {
		public UsernameToken UsernameToken;
	}
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2005/Atom")]
	public class contentType {
		
		[System.Xml.Serialization.XmlAnyElementAttribute()]
		[System.Xml.Serialization.XmlTextAttribute()]
		public System.Xml.XmlNode[] Any;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute(contentTypeMode.xml)]
		public contentTypeMode mode;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		[System.ComponentModel.DefaultValueAttribute("text/plain")]
		public string type = "text/plain";
	}
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2005/Atom")]
	public class generatorType {
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
		public string uri;
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string version;
		
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value;
	}
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2005/Atom")]
	[System.Xml.Serialization.XmlRootAttribute("entry", ElementName="entry", Namespace="http://www.w3.org/2005/Atom")]
	public class entryType {
		
		public contentType title;

		[System.Xml.Serialization.XmlElementAttribute("link")]
		public linkType[] link;
		
		public authorType author;
		
		public generatorType generator;
		
		[System.Xml.Serialization.XmlElementAttribute("contributor")]
		public authorType[] contributor;
		
		public string id;
		
		/// <summary>
		/// updated has no Specified flag, so it is always written, as DateTime.MinValue when it was
		/// never set.
		/// </summary>
		public System.DateTime updated;
		
		public System.DateTime published;
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool publishedSpecified;
		
		public contentType summary;
		
		[System.Xml.Serialization.XmlElementAttribute("content")]
		public contentType[] content;
		
		public categoryType[] category;
		
		public contentType rights;
	}
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2005/Atom")]
	public enum contentTypeMode {
		
		xml,
		
		escaped,
		
		base64,
	}
}
