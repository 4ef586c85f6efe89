/*
 * Maps Atom entries in the purl.org Atom namespace to and from objects through XmlSerializer, and
 * holds no logic of its own. entryType is the only root element. It holds a title, links, an
 * author, a generator, contributors, three dates and content, and the smaller types here describe
 * each of those parts. Text-like parts share contentType, which keeps its raw child nodes as they
 * are. Two enums list the allowed content modes and link relation words.
 */
namespace LANNEVEL.BrariZo.Blogging.Atom {
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System;
	using System.Xml;
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="contentType.Impl", Namespace="http://purl.org/atom/ns#")]
	public class contentType {
		
		/// <summary>
		/// Both attributes sit on one XmlNode array, so the element's child elements and bare text
		/// are all kept in document order. Markup inside the content therefore survives a read and
		/// write.
		/// </summary>
		[XmlAnyElement()]
		[XmlText()]
		public XmlNode[] Any;
		
		/// <summary>
		/// DefaultValue matches the initial value, so the serializer leaves the mode attribute out
		/// when it is xml. Only escaped or base64 get written.
		/// </summary>
		[XmlAttribute()]
		[System.ComponentModel.DefaultValue(contentTypeMode.xml)]
		public contentTypeMode mode = contentTypeMode.xml;
		
		/// <summary>
		/// This field has no DefaultValue, so type is written on every serialize, as text/plain
		/// unless it was changed.
		/// </summary>
		[XmlAttribute()]
		public string type = "text/plain";
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="generatorType.Impl", Namespace="http://purl.org/atom/ns#")]
	public class generatorType {
		
		[XmlAttribute(DataType="anyURI")]
		public string uri;
		
		[XmlAttribute()]
		public string version;
		
		[XmlText()]
		public string Value;
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="authorType.Impl", Namespace="http://purl.org/atom/ns#")]
	public class authorType {
		
		public string name;
		
		[XmlElement(DataType="anyURI")]
		public string url;
		
		[XmlElement(DataType="normalizedString")]
		public string email;
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="linkType.Impl", Namespace="http://purl.org/atom/ns#")]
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
		
		/// <summary>
		/// length is a plain int, so it is always written, as 0 when no length was set.
		/// </summary>
		[XmlAttribute()]
		public int length;
	}
	
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://purl.org/atom/ns#")]
	[System.Xml.Serialization.XmlRootAttribute("entry", Namespace="http://purl.org/atom/ns#", IsNullable=false)]
	public class entryType {
		
		public contentType title;
		
		[XmlElement("link")]
		public linkType[] link;
		
		public authorType author;
		
		public generatorType generator;
		
		[XmlElement("contributor")]
		public authorType[] contributor;
		
		public string id;
		
		public System.DateTime created;
		
		/// <summary>
		/// XmlSerializer writes created only when this flag is true, and sets the flag true when it
		/// reads the element. The same pattern holds for issued and modified below.
		/// </summary>
		[XmlIgnore()]
		public bool createdSpecified;
		
		public System.DateTime issued;
		
		[XmlIgnore()]
		public bool issuedSpecified;
		
		public System.DateTime modified;
		
		[XmlIgnore()]
		public bool modifiedSpecified;
		
		public contentType tagline;
		
		/// <summary>
		/// Repeated content elements are read straight into this array with no wrapper element, as
		/// link and contributor are.
		/// </summary>
		[XmlElement("content")]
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
		
		/// <summary>
		/// XmlEnum maps the dotted XML word to the C# name, so service.edit reads as serviceedit
		/// and is written back with the dot.
		/// </summary>
		[XmlEnum("service.edit")]
		serviceedit,
		
		[XmlEnum("service.post")]
		servicepost,
		
		[XmlEnum("service.feed")]
		servicefeed,
	}
}
