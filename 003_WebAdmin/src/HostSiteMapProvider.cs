/*
 * Builds the admin site's navigation tree once, in the constructor, and answers ASP.NET site map
 * queries from it. A fixed Home root and a Storage section come first. Then each module's site map
 * XML fragments are parsed and added recursively, and the root's direct children are reordered by
 * their numeric order attribute. Child collections and parent links live in two dictionaries owned
 * by the provider.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using LANNEVEL.BrariZo.Common;

public class HostSiteMapProvider : SiteMapProvider
{
    private SiteMapNode _oRoot = null;
    private SiteMapNode _oStorageRoot = null;
    private IDictionary<SiteMapNode, SiteMapNodeCollection> _oChildNodes = null;
    private IDictionary<SiteMapNode, SiteMapNode> _oParentNodes = null;

    public HostSiteMapProvider()
    {
        _oChildNodes = new Dictionary<SiteMapNode, SiteMapNodeCollection>();
        _oParentNodes = new Dictionary<SiteMapNode, SiteMapNode>();

        _oRoot = new SiteMapNode(this, "~/Default.aspx", "~/Default.aspx", "Administration Home", "Home Page");

        _oStorageRoot = new SiteMapNode(this, "~/Storage/Default.aspx", "~/Storage/Default.aspx", "Storage", "Change how and where newsgroups and messages are stored");
        // Order 0 puts Storage among the first top-level entries; nodes without a parseable order
        // also count as 0.
        _oStorageRoot["order"] = "0";
        _oStorageRoot["largeImageUrl"] = "~/Images/Storage.png";

        _oRoot.ChildNodes.Add(_oStorageRoot);
        _oParentNodes.Add(_oStorageRoot, _oRoot);

        foreach (ModuleSettings setting in CoreService.Current.GetModuleSettings())
        {
            string[] strSiteMapRoots;
            // A module whose fragment is a hidden resource (its .resx is missing) is skipped; its
            // pages stay reachable by URL.
            try { strSiteMapRoots = setting.HostAdminSiteMapRoots; }
            catch (System.Resources.MissingManifestResourceException) { continue; }

            // Each root string is a separate XML document. One that is malformed or lacks a url,
            // title or description attribute is skipped by the empty catch, but any nodes added
            // before the failure stay in the tree.
            if (strSiteMapRoots != null)
            {
                foreach (string strSiteMapRoot in strSiteMapRoots)
                {
                    XmlDocument oDocument = new XmlDocument();

                    try
                    {
                        oDocument.LoadXml(strSiteMapRoot);

                        AddSiteMapNode(_oRoot, oDocument.DocumentElement);
                    }
                    catch
                    {
                    }
                }
            }
        }

        List<SiteMapNode> orderedNodes = new List<SiteMapNode>();

        foreach (SiteMapNode node in _oRoot.ChildNodes)
        {
            orderedNodes.Add(node);
        }

        // TryParse leaves 0 on failure, so a missing or non-numeric order sorts as 0. List.Sort is
        // not stable, so entries with equal orders may swap.
        orderedNodes.Sort(delegate(SiteMapNode x, SiteMapNode y)
        {
            string strOrderX = x["order"];
            string strOrderY = y["order"];

            int iOrderX, iOrderY;

            int.TryParse(strOrderX, out iOrderX);
            int.TryParse(strOrderY, out iOrderY);

            return iOrderX.CompareTo(iOrderY);
        });

        // Only the root's direct children are reordered; deeper levels keep the order in which
        // their fragments were read.
        _oRoot.ChildNodes.Clear();

        foreach (SiteMapNode node in orderedNodes)
        {
            _oRoot.ChildNodes.Add(node);
        }
    }

    private void AddSiteMapNode(SiteMapNode root, XmlNode data)
    {
        // The url, title and description attributes are required, and url serves as both key and
        // URL. Every other attribute is copied onto the node as a custom attribute.
        SiteMapNode node = new SiteMapNode(this, data.Attributes["url"].Value, data.Attributes["url"].Value, data.Attributes["title"].Value, data.Attributes["description"].Value);

        foreach (XmlAttribute attribute in data.Attributes)
        {
            if (attribute.Name != "url" && attribute.Name != "title" && attribute.Name != "description")
            {
                node[attribute.Name] = attribute.Value;
            }
        }

        SiteMapNode parent = root;

        // A Storage attribute on an element at any depth moves it under the Storage section
        // instead of its XML parent; its own children still follow it.
        if (node["Storage"] != null)
        {
            parent = _oStorageRoot;
        }

        parent.ChildNodes.Add(node);
        _oParentNodes.Add(node, parent);

        foreach (XmlNode child in data.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
                continue;
            AddSiteMapNode(node, child);
        }
    }

    public override SiteMapNode FindSiteMapNode(string rawUrl)
    {
        return FindSiteMapNode(rawUrl, _oRoot);
    }

    private SiteMapNode FindSiteMapNode(string rawUrl, SiteMapNode node)
    {
        // Searches depth-first from the root, matching the stored URL as written or resolved to an
        // absolute path, ignoring case; the first match found wins.
        if (StringComparer.InvariantCultureIgnoreCase.Compare(node.Url, rawUrl) == 0 ||
            StringComparer.InvariantCultureIgnoreCase.Compare(VirtualPathUtility.ToAbsolute(node.Url), rawUrl) == 0)
        {
            return node;
        }
        else
        {
            foreach (SiteMapNode childNode in node.ChildNodes)
            {
                SiteMapNode foundNode = FindSiteMapNode(rawUrl, childNode);

                if (foundNode != null)
                {
                    return foundNode;
                }
            }
        }

        return null;
    }

    public override SiteMapNodeCollection GetChildNodes(SiteMapNode node)
    {
        SiteMapNodeCollection collection;

        // SiteMapNode.ChildNodes is answered through this method, so the Add calls made during
        // construction land in these stored collections, each created empty on first request.
        lock (_oChildNodes)
        {
            if (!_oChildNodes.TryGetValue(node, out collection))
            {
                collection = new SiteMapNodeCollection();
                _oChildNodes.Add(node, collection);
            }
        }

        return collection;
    }

    public override SiteMapNode GetParentNode(SiteMapNode node)
    {
        SiteMapNode parent;

        if (_oParentNodes.TryGetValue(node, out parent))
        {
            return parent;
        }

        return null;
    }

    protected override SiteMapNode GetRootNodeCore()
    {
        return _oRoot;
    }
}
