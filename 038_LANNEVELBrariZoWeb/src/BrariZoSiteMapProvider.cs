/*
 * Serves a two-level site map for a web application. Every lookup first calls BuildNodes, which
 * fills the root and the group nodes under a lock the first time. The lookups then answer from
 * those two fields, and subclasses choose the group type and the root's text.
 */
using System.Collections.Generic;
using System.Web;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// A site map of the current virtual server's newsgroups of one type: a root node with one
	/// node per newsgroup at "~/group". The nodes are built once per provider.
	/// </summary>
	public abstract class BrariZoSiteMapProvider : SiteMapProvider
	{
		private SiteMapNode _oRoot;
		private SiteMapNodeCollection _oGroupNodes;

		protected abstract NewsgroupType NewsgroupType { get; }

		protected abstract string RootNodeText { get; }

		protected abstract string RootNodeDescription { get; }

		private void BuildNodes()
		{
			lock (this)
			{
				if (_oRoot != null)
					return;

				SiteMapNode oRoot = new SiteMapNode(this, "~/Default.aspx", "~/Default.aspx", RootNodeText, RootNodeDescription);
				_oGroupNodes = new SiteMapNodeCollection();

				foreach (Newsgroup oGroup in VirtualServer.Current.Newsgroups)
				{
					if (oGroup.Type == NewsgroupType)
					{
						string strUrl = "~/" + oGroup.Name;
						// A group with no friendly name shows its name instead.
						_oGroupNodes.Add(new SiteMapNode(this, strUrl, strUrl, oGroup.FriendlyName ?? oGroup.Name, oGroup.Description));
					}
				}

				// The root is set only after the loop, so a failure while listing groups leaves it
				// null and the next call rebuilds the map.
				_oRoot = oRoot;
			}
		}

		public override SiteMapNode FindSiteMapNode(string rawUrl)
		{
			BuildNodes();

			if (IsUrl(_oRoot, rawUrl))
				return _oRoot;

			foreach (SiteMapNode oNode in _oGroupNodes)
			{
				if (IsUrl(oNode, rawUrl))
					return oNode;
			}

			return null;
		}

		private static bool IsUrl(SiteMapNode node, string rawUrl)
		{
			// Matches the app-relative URL or its absolute form, ignoring case; with the
			// application at /news, "~/a.b" also matches "/news/a.b".
			return string.Compare(node.Url, rawUrl, true) == 0 || string.Compare(VirtualPathUtility.ToAbsolute(node.Url), rawUrl, true) == 0;
		}

		public override SiteMapNodeCollection GetChildNodes(SiteMapNode node)
		{
			BuildNodes();
			// Only the root has children, and the read-only wrapper keeps callers from editing the
			// cached list.
			return node == _oRoot ? SiteMapNodeCollection.ReadOnly(_oGroupNodes) : new SiteMapNodeCollection();
		}

		public override SiteMapNode GetParentNode(SiteMapNode node)
		{
			BuildNodes();
			// Every node other than the root, even one from another provider, gets the root as its
			// parent.
			return node == _oRoot ? null : _oRoot;
		}

		protected override SiteMapNode GetRootNodeCore()
		{
			BuildNodes();
			return _oRoot;
		}
	}
}
