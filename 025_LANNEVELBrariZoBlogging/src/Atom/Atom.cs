/*
 * Describes an Atom publishing endpoint as a SOAP web service, together with the XML shapes it
 * exchanges. AtomAPI declares PUT, DELETE and POST as abstract web methods, and each expects a
 * WS-Security header that ASP.NET deserializes into the shared SecurityValue field. The other
 * classes and enums are XmlSerializer mappings. entryType is the root entry element and is built
 * from contentType, linkType, authorType and generatorType, while Security, UsernameToken and
 * passwordType carry the credentials. Atom1.Parse deserializes posted entries through entryType
 * and reads their title and content out of contentType.
 */
namespace LANNEVEL.BrariZo.Blogging.Atom {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Web.Services.WebServiceBindingAttribute(Name="AtomAPISoap", Namespace="http://schemas.xmlsoap.org/wsdl/http/")]
    public abstract class AtomAPI : System.Web.Services.WebService {
        
        /// <summary>
        /// Each of the three methods below names this field in its SoapHeader attribute, so the
        /// incoming Security header lands here, where a subclass reads the credentials.
        /// </summary>
        public Security SecurityValue;
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityValue")]
        [WebMethodAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.xmlsoap.org/wsdl/http/PUT", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        public abstract void PUT([System.Xml.Serialization.XmlElementAttribute("PUT", Namespace="http://schemas.xmlsoap.org/wsdl/http/")] entryType PUT1);
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityValue")]
        [WebMethodAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.xmlsoap.org/wsdl/http/DELETE", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        public abstract void DELETE();
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("SecurityValue")]
        [WebMethodAttribute()]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://schemas.xmlsoap.org/wsdl/http/POST", RequestNamespace="http://schemas.xmlsoap.org/wsdl/http/", ResponseNamespace="http://schemas.xmlsoap.org/wsdl/http/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public abstract void POST([System.Xml.Serialization.XmlElementAttribute(Namespace="http://purl.org/atom/ns#")] ref entryType entry);
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/secext")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/secext", IsNullable=false)]
    public class Security : System.Web.Services.Protocols.SoapHeader {
        
        public UsernameToken UsernameToken;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/secext")]
    public class UsernameToken {
        
        public string Username;
        
        /// <summary>
        /// Serialized as an element whose Type attribute and text content come from passwordType.
        /// </summary>
        public passwordType Password;
        
        public string Nonce;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/utility")]
        public string Created;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/secext")]
    public class passwordType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://purl.org/atom/ns#")]
    public class contentType {
        
        [System.Xml.Serialization.XmlTextAttribute()]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlNode[] Any;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(contentTypeMode.xml)]
        public contentTypeMode mode;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute("text/plain")]
        public string type = "text/plain";
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://purl.org/atom/ns#")]
    public class generatorType {
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string url;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://purl.org/atom/ns#")]
    public class authorType {
        
        public string name;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string url;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string email;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://purl.org/atom/ns#")]
    public class linkType {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public linkTypeRel rel;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type;
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
        public string href;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string title;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://purl.org/atom/ns#")]
    [System.Xml.Serialization.XmlRootAttribute("entry", ElementName="entry", Namespace="http://purl.org/atom/ns#")]
    public class entryType {
        
        public contentType title;
        
        [System.Xml.Serialization.XmlElementAttribute("link")]
        public linkType[] link;
        
        public authorType author;
        
        public generatorType generator;
        
        [System.Xml.Serialization.XmlElementAttribute("contributor")]
        public authorType[] contributor;
        
        public string id;
        
        public System.DateTime modified;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool modifiedSpecified;
        
        public System.DateTime issued;
        
        public System.DateTime created;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool createdSpecified;
        
        public contentType summary;
        
        [System.Xml.Serialization.XmlElementAttribute("content")]
        public contentType[] content;
    }

    [XmlType(Namespace="http://purl.org/atom/ns#")]
    public enum contentTypeMode {
        
        xml,
        
        escaped,
        
        base64,
    }
    
    [XmlType(Namespace="http://purl.org/atom/ns#")]
    public enum linkTypeRel {
        
        alternate,
        
        start,
        
        next,
        
        prev,
        
        [XmlEnum("service.edit")]
        serviceedit,
        
        [XmlEnum("service.post")]
        servicepost,
        
        [XmlEnum("service.feed")]
        servicefeed,
    }
}
