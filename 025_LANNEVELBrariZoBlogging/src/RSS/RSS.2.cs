/*
 * XmlSerializer shapes for an RSS 1.0 document. An RDF root in the RDF syntax namespace holds one
 * channel, whose items repeat as item elements. Channel_, Image_, Item_ and TextInput_ add nothing
 * but a root element in the RSS 1.0 namespace, so each part can also be serialized on its own.
 */
namespace LANNEVEL.BrariZo.Blogging.RSS {
	using System.Xml.Serialization;

	/// <remarks comment="http://purl.org/rss/1.0/"/>
	[XmlRoot("RDF", Namespace="http://www.w3.org/1999/02/22-rdf-syntax-ns#", IsNullable=false)] 
	public class RDF {

		public Channel channel;
	}

	public class Channel {
		
		public string title;
		
		public string link;
		
		public string description;
		
		public Image image;
		
		/// <summary>
		/// Items repeat directly under the channel as item elements, with no wrapper.
		/// </summary>
		[XmlElement("item")]
		public Item[] items;
		
		public TextInput textinput;
	}
	
	public class Image {
		
		public string title;
		
		public string url;
		
		public string link;
	}
	
	public class Item {
		
		public string title;
		
		public string link;
		
		public string description;
		
		/// <summary>
		/// Abstract is read from an attribute in the content module namespace, not from a child
		/// element.
		/// </summary>
		[XmlAttribute("Abstract",Namespace="http://purl.org/rss/1.0/modules/content/")]
		public string Abstract;
		
		/// <summary>
		/// The element name is the field name as it stands, in the annotate module namespace.
		/// </summary>
		[XmlElement(Namespace="http://purl.org/rss/1.0/modules/annotate/")]
		public string __2_0;
	}

	public class TextInput {
		
		public string title;
		
		public string description;
		
		public string name;

		public string link;
	}

	[XmlRoot("Channel", Namespace="http://purl.org/rss/1.0/", IsNullable=false)] 
	public class Channel_ : Channel {
	}

	[XmlRoot("Image", Namespace="http://purl.org/rss/1.0/", IsNullable=false)] 
	public class Image_ : Image {
	}

	[XmlRoot("Item", Namespace="http://purl.org/rss/1.0/", IsNullable=false)] 
	public class Item_ : Item {
	}

	[XmlRoot("TextInput", Namespace="http://purl.org/rss/1.0/", IsNullable=false)] 
	public class TextInput_: TextInput {
	}
}
