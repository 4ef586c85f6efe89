/*
 * Serialization shapes for the parts of an Atom 1.0 entry, plus a WS-Security username token used
 * as a SOAP header. Author, link and category map to the 2005 Atom namespace. UsernameToken and
 * passwordType map to the secext namespace, except Created, which sits in the utility namespace.
 */
namespace LANNEVEL.BrariZo.Blogging.Atom1 {
	using System.Xml.Serialization;
	using System;
	using System.Xml;
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2005/Atom")]
	public class authorType {
		
		public string name;
		
		/// <summary>
		/// Atom 1.0 names this element uri, where the 0.3 author uses url.
		/// </summary>
		[XmlElement(DataType="anyURI")]
		public string uri;
		
		[XmlElement(DataType="normalizedString")]
		public string email;
	}
	
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2005/Atom")]
	public class linkType {
		
		[XmlAttribute()]
		public string rel;
		
		[XmlAttribute()]
		public string type;
		
		[XmlAttribute(DataType="anyURI")]
		public string href;
		
		[XmlAttribute()]
		public string hreflang;
		
		[XmlAttribute()]
		public string title;
		
		[XmlAttribute()]
		public int length;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.w3.org/2005/Atom")]
	public class categoryType {
		
		/// <summary>
		/// term, scheme and label are all written as attributes of the category element, and none
		/// of them as child elements.
		/// </summary>
		[XmlAttribute("term")]
		public string term;
		
		[XmlAttribute("scheme")]
		public string scheme;
		
		[XmlAttribute("label")]
		public string label;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/secext")]
	public class UsernameToken {
		
		public string Username;
		
		public passwordType Password;
		
		public string Nonce;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/utility")]
		public string Created;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.xmlsoap.org/ws/2002/07/secext")]
	public class passwordType {
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Type;
		
		/// <summary>
		/// Collects every attribute on Password other than Type, so extra attributes are kept on
		/// read and written back out.
		/// </summary>
		[System.Xml.Serialization.XmlAnyAttributeAttribute()]
		public System.Xml.XmlAttribute[] AnyAttr;
		
		/// <summary>
		/// The password text itself is the element content.
		/// </summary>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value;
	}
	
	[XmlType(Namespace="http://www.w3.org/2005/Atom")]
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
