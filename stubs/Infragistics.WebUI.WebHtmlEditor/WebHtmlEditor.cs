// Stands in for the vendor's WebHtmlEditor control (Infragistics.WebUI.WebHtmlEditor): an HTML
// text area whose text goes in and out (Text, and TextXhtml made well-formed with HtmlAgilityPack).
// Its toolbar items, spell checker and upload folder are kept as plain properties; the vendor's
// rich editing client script, dialogs and uploads are not rebuilt.
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Infragistics.WebUI.WebHtmlEditor
{
	public enum ToolbarItemType
	{
		Separator, DoubleSeparator, RowSeparator, Bold, Italic, Underline, Strikethrough, Superscript, Subscript,
		Cut, Copy, Paste, Undo, Redo, LeftJustify, CenterJustify, RightJustify, FullJustify, Indent, Outdent,
		UnorderedList, OrderedList, InsertRule, FontColor, FontHighlight, SpecialCharacter, InsertTable,
		ToggleBorders, InsertLink, RemoveLink, Save, Open, Preview, Print, FontName, FontSize, FontFormatting,
		FontStyle, Insert, Zoom, SpellCheck, WordCount, FileUpload, ImageUpload, InsertImage, InsertFlash,
		InsertWindowsMedia, InsertBookmark
	}

	public enum ActionType { Button, FileUploadButton, ImageUploadButton }

	public class ToolbarItem
	{
		public ToolbarItemType Type { get; set; }
		public string Key { get; set; }
		public virtual ActionType Action { get { return ActionType.Button; } }
	}

	public class ToolbarUploadButton : ToolbarItem
	{
		public string ImageName { get; set; }

		public override ActionType Action
		{
			get { return Type == ToolbarItemType.ImageUpload ? ActionType.ImageUploadButton : ActionType.FileUploadButton; }
		}
	}

	public class Toolbar
	{
		private ArrayList items = new ArrayList();

		public IList Items { get { return items; } }

		/// <summary>The item with that key, else the first of that action type.</summary>
		public ToolbarItem FindByKeyOrType(ActionType type, string key)
		{
			foreach (ToolbarItem item in items)
				if (key != null && item.Key == key)
					return item;
			foreach (ToolbarItem item in items)
				if (item.Action == type)
					return item;
			return null;
		}
	}

	[ValidationProperty("Text")]
	public class WebHtmlEditor : WebControl, IPostBackDataHandler
	{
		private Toolbar toolbar = new Toolbar();

		public WebHtmlEditor() : base(HtmlTextWriterTag.Textarea)
		{
		}

		public Toolbar Toolbar { get { return toolbar; } }
		public string SpellCheckerID { get; set; }

		public string UploadedFilesDirectory
		{
			get { return (string)ViewState["UploadedFilesDirectory"]; }
			set { ViewState["UploadedFilesDirectory"] = value; }
		}

		/// <summary>The HTML being edited.</summary>
		public string Text
		{
			get { return (string)ViewState["Text"] ?? string.Empty; }
			set { ViewState["Text"] = value; }
		}

		/// <summary>The text as well-formed XHTML, opened with &lt;html&gt;&lt;body&gt; and left unclosed.</summary>
		public string TextXhtml
		{
			get
			{
				HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
				document.LoadHtml(Text);
				StringWriter output = new StringWriter();
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.ConformanceLevel = ConformanceLevel.Fragment;
				using (XmlWriter writer = XmlWriter.Create(output, settings))
					foreach (HtmlAgilityPack.HtmlNode node in document.DocumentNode.ChildNodes)
						WriteXhtml(writer, node);
				return "<html><body>" + output.ToString();
			}
		}

		private static void WriteXhtml(XmlWriter writer, HtmlAgilityPack.HtmlNode node)
		{
			switch (node.NodeType)
			{
				case HtmlAgilityPack.HtmlNodeType.Text:
					writer.WriteString(HttpUtility.HtmlDecode(((HtmlAgilityPack.HtmlTextNode)node).Text));
					break;
				case HtmlAgilityPack.HtmlNodeType.Element:
					string name = node.Name.ToLowerInvariant();
					if (XmlConvert.VerifyNCName(name) == null)
						break;
					writer.WriteStartElement(name);
					foreach (HtmlAgilityPack.HtmlAttribute attribute in node.Attributes)
						if (!attribute.Name.Contains(":"))
							writer.WriteAttributeString(attribute.Name.ToLowerInvariant(), HttpUtility.HtmlDecode(attribute.Value));
					foreach (HtmlAgilityPack.HtmlNode child in node.ChildNodes)
						WriteXhtml(writer, child);
					writer.WriteEndElement();
					break;
			}
		}

		public void AddToolbarItem(ToolbarItemType type)
		{
			ToolbarItem item = type == ToolbarItemType.FileUpload || type == ToolbarItemType.ImageUpload
				? new ToolbarUploadButton() : new ToolbarItem();
			item.Type = type;
			item.Key = type.ToString();
			toolbar.Items.Add(item);
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Rows, "15");
			writer.AddAttribute(HtmlTextWriterAttribute.Cols, "70");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.WriteEncodedText(Text);
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string text = postCollection[postDataKey];
			if (text == null || text == Text)
				return false;
			Text = text;
			return true;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}
	}
}
