// Stands in for the vendor's UltraWebTree control (Infragistics.WebUI.UltraWebNavigator): a small
// working tree. It renders its nodes as nested lists (with check boxes when asked), keeps them in
// view state, raises DemandLoad when an unloaded node is expanded and NodeClicked when a node is
// clicked (both by postback), and calls the page's client functions named in ClientSideEvents.
// The vendor's client script is not rebuilt.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.UltraWebNavigator
{
	public delegate void DemandLoadEventHandler(object sender, WebTreeNodeEventArgs e);
	public delegate void NodeClickedEventHandler(object sender, WebTreeNodeEventArgs e);

	public class WebTreeNodeEventArgs : EventArgs
	{
		public WebTreeNodeEventArgs(Node node)
		{
			Node = node;
		}

		public Node Node { get; private set; }
	}

	/// <summary>Names of the page's client functions called on node events (function(treeId, nodeId)).</summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class ClientSideEvents
	{
		public string NodeClick { get; set; }
		public string NodeChecked { get; set; }
		public string NodeExpand { get; set; }
	}

	/// <summary>A tree item with its text and the data it stands for.</summary>
	public class Leaf
	{
		public string Text { get; set; }
		public string DataPath { get; set; }
		public string DataKey { get; set; }
	}

	public class Node : Leaf
	{
		internal Nodes owner;

		public Node()
		{
			Nodes = new Nodes(this);
		}

		public Nodes Nodes { get; private set; }
		public bool ShowExpand { get; set; }
		public bool Checked { get; set; }
		public bool Expanded { get; set; }

		/// <summary>The node's place, as "2" or "2_0" for a child node.</summary>
		internal string Path
		{
			get
			{
				string index = owner == null ? "0" : owner.IndexOf(this).ToString();
				return owner != null && owner.Parent != null ? owner.Parent.Path + "_" + index : index;
			}
		}

		internal object Save()
		{
			return new object[] { Text, DataPath, DataKey, ShowExpand, Checked, Expanded, Nodes.Save() };
		}

		internal void Load(object[] state)
		{
			Text = (string)state[0];
			DataPath = (string)state[1];
			DataKey = (string)state[2];
			ShowExpand = (bool)state[3];
			Checked = (bool)state[4];
			Expanded = (bool)state[5];
			Nodes.Load((object[])state[6]);
		}
	}

	public class Nodes : CollectionBase
	{
		private Node parent;

		internal Nodes(Node parent)
		{
			this.parent = parent;
		}

		internal Node Parent { get { return parent; } }

		public Node this[int index] { get { return (Node)List[index]; } }

		public Node Add(string text)
		{
			Node node = new Node();
			node.Text = text;
			Add(node);
			return node;
		}

		public int Add(Node node)
		{
			return List.Add(node);
		}

		public int IndexOf(Node node)
		{
			return List.IndexOf(node);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			((Node)value).owner = this;
		}

		internal Node FromPath(string path)
		{
			Nodes list = this;
			Node node = null;
			foreach (string part in path.Split('_'))
			{
				int index;
				if (!int.TryParse(part, out index) || index < 0 || index >= list.Count)
					return null;
				node = list[index];
				list = node.Nodes;
			}
			return node;
		}

		internal object[] Save()
		{
			object[] state = new object[Count];
			for (int i = 0; i < state.Length; i++)
				state[i] = this[i].Save();
			return state;
		}

		internal void Load(object[] state)
		{
			Clear();
			foreach (object[] item in state)
			{
				Node node = new Node();
				Add(node);
				node.Load(item);
			}
		}
	}

	[ParseChildren(true), PersistChildren(false)]
	public class UltraWebTree : WebControl, IPostBackEventHandler, IPostBackDataHandler
	{
		private Nodes nodes = new Nodes(null);

		public UltraWebTree() : base(HtmlTextWriterTag.Div)
		{
		}

		public event DemandLoadEventHandler DemandLoad;
		public event NodeClickedEventHandler NodeClicked;

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public Nodes Nodes { get { return nodes; } }

		public bool CheckBoxes { get; set; }

		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ClientSideEvents ClientSideEvents { get; } = new ClientSideEvents();

		protected override object SaveViewState()
		{
			return new object[] { base.SaveViewState(), nodes.Save() };
		}

		protected override void LoadViewState(object savedState)
		{
			object[] state = (object[])savedState;
			base.LoadViewState(state[0]);
			nodes.Load((object[])state[1]);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
			{
				Page.ClientScript.GetPostBackEventReference(this, string.Empty);
				if (CheckBoxes)
					Page.RegisterRequiresPostBack(this);
			}
		}

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			int colon = eventArgument.IndexOf(':');
			if (colon < 0)
				return;
			Node node = nodes.FromPath(eventArgument.Substring(colon + 1));
			if (node == null)
				return;
			switch (eventArgument.Substring(0, colon))
			{
				case "Expand":
					node.Expanded = !node.Expanded;
					if (node.Expanded && node.Nodes.Count == 0 && DemandLoad != null)
						DemandLoad(this, new WebTreeNodeEventArgs(node));
					break;
				case "Click":
					if (NodeClicked != null)
						NodeClicked(this, new WebTreeNodeEventArgs(node));
					break;
			}
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			if (CheckBoxes)
				LoadChecks(nodes, postCollection);
			return false;
		}

		private void LoadChecks(Nodes list, NameValueCollection postCollection)
		{
			foreach (Node node in list)
			{
				node.Checked = postCollection[UniqueID + "$c" + node.Path] != null;
				LoadChecks(node.Nodes, postCollection);
			}
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderNodes(writer, nodes);
		}

		private string ClientCall(string function, Node node)
		{
			return string.Format("{0}('{1}','{1}_{2}');", function, ClientID, node.Path);
		}

		private void RenderNodes(HtmlTextWriter writer, Nodes list)
		{
			writer.RenderBeginTag(HtmlTextWriterTag.Ul);
			foreach (Node node in list)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_" + node.Path);
				if (node.DataPath != null)
					writer.AddAttribute("data-path", node.DataPath);
				if (node.DataKey != null)
					writer.AddAttribute("data-key", node.DataKey);
				writer.RenderBeginTag(HtmlTextWriterTag.Li);
				// Expansion is shown as "[+]" or "[-]" text links that post back, whereas the
				// vendor tree draws expand images and expands nodes through its own client script.
				if (node.ShowExpand || node.Nodes.Count > 0)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, "Expand:" + node.Path));
					if (!string.IsNullOrEmpty(ClientSideEvents.NodeExpand))
						writer.AddAttribute(HtmlTextWriterAttribute.Onclick, ClientCall(ClientSideEvents.NodeExpand, node));
					writer.RenderBeginTag(HtmlTextWriterTag.A);
					writer.Write(node.Expanded ? "[-]" : "[+]");
					writer.RenderEndTag();
					writer.Write(" ");
				}
				if (CheckBoxes)
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
					writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$c" + node.Path);
					if (node.Checked)
						writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
					if (!string.IsNullOrEmpty(ClientSideEvents.NodeChecked))
						writer.AddAttribute(HtmlTextWriterAttribute.Onclick, ClientCall(ClientSideEvents.NodeChecked, node));
					writer.RenderBeginTag(HtmlTextWriterTag.Input);
					writer.RenderEndTag();
				}
				writer.AddAttribute(HtmlTextWriterAttribute.Href, !string.IsNullOrEmpty(ClientSideEvents.NodeClick)
					? "javascript:" + ClientCall(ClientSideEvents.NodeClick, node)
					: Page.ClientScript.GetPostBackClientHyperlink(this, "Click:" + node.Path));
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.WriteEncodedText(node.Text ?? string.Empty);
				writer.RenderEndTag();
				if (node.Expanded && node.Nodes.Count > 0)
					RenderNodes(writer, node.Nodes);
				writer.RenderEndTag();
			}
			writer.RenderEndTag();
		}
	}
}
