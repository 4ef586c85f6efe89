using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Xml;

using LANNEVEL.BrariZo.Common;

/// <summary>
/// Custom SiteMap Provider built to query core services for where it should be. Plugins can implement an Administration SiteMap that each sitemap provider 
/// will query.
/// </summary>
public class ServerSiteMapProvider : SiteMapProvider
{
    private SiteMapNode _oRoot;

    /// <summary>
    /// Constructor, Instantiates the root node, obtains a list of types that are registered with BrariZo that have constructed sitemap contributions for us that we can use,
    /// and for each one in turn parses its contributions into the tree below the root node
    /// </summary>
    public ServerSiteMapProvider()
    {
        _oChildNodes = new Dictionary<SiteMapNode, SiteMapNodeCollection>();
        _oParentNodes = new Dictionary<SiteMapNode, SiteMapNode>();
        _oRoot = new SiteMapNode(this,"~/Default.aspx","~/Default.aspx","Administration Home","Home Page");
        ModuleSettings[] settings = CoreService.Current.GetModuleSettings();
        foreach (ModuleSettings setting in settings)
        {
            string[] moduleSettings;
            // A module whose site-map fragment resource is missing adds no nodes.
            try { moduleSettings = setting.ServerAdminSiteMapRoots; }
            catch (System.Resources.MissingManifestResourceException) { continue; }
            if (moduleSettings != null)
            {
                foreach (string module in moduleSettings)
                {
                    XmlDocument doc = new XmlDocument();
                    // Each contribution must be a well-formed XML fragment; a malformed one throws
                    // here and the provider fails to construct.
                    doc.LoadXml(module);
                    AddSiteMapNode(_oRoot,doc.DocumentElement);
                }
            }
        }
        // All the modules are loaded now - sort the root node children by "order"
        List<SiteMapNode> list = new List<SiteMapNode>();
        foreach(SiteMapNode node in _oRoot.ChildNodes)
        {
            list.Add(node);
        }
        // Missing or non-numeric "order" values parse as 0, so those nodes sort among any nodes
        // ordered at 0.
        list.Sort(delegate(SiteMapNode x,SiteMapNode y)
        {
            string orderX = x["order"];
            string orderY = y["order"];
            int orderXint, orderYint;
            int.TryParse(orderX, out orderXint);
            int.TryParse(orderY, out orderYint);
            return orderXint.CompareTo(orderYint);
        }
        );
        // The children are rebuilt in sorted order because the collection is re-populated from the
        // sorted list.
        _oRoot.ChildNodes.Clear();
        foreach(SiteMapNode node in list)
        {
            _oRoot.ChildNodes.Add(node);
        }

    }

    private void AddSiteMapNode(SiteMapNode root,XmlNode data)
    {
        // Every element must carry url, title and description attributes, otherwise this throws;
        // the url also serves as the node key.
        SiteMapNode node = new SiteMapNode(this, data.Attributes["url"].Value,data.Attributes["url"].Value,data.Attributes["title"].Value, data.Attributes["description"].Value);
        root.ChildNodes.Add(node);
        // A node that appears twice throws here, because each node may be registered with only one
        // parent.
        _oParentNodes.Add(node,root);
        foreach (XmlAttribute attribute in data.Attributes)
        {
            // Every other attribute becomes a custom node attribute, which is how "order" reaches
            // the sort.
            if (attribute.Name != "url" && attribute.Name != "title" && attribute.Name != "description")
                node[attribute.Name] = attribute.Value;
        }
        foreach (XmlNode childNode in data.ChildNodes)
        {
            if (childNode.NodeType != XmlNodeType.Element)
                continue;
            AddSiteMapNode(node, childNode);
        }
    }

    /// <summary>
    /// See Base Definition
    /// </summary>
    /// <param name="rawUrl"></param>
    /// <returns></returns>
    public override SiteMapNode FindSiteMapNode(string rawUrl)
    {
        return FindSiteMapNode(rawUrl, _oRoot);
    }

    /// <summary>
    /// Find a node for a URL from our start node.
    /// </summary>
    /// <param name="rawUrl"></param>
    /// <param name="node"></param>
    /// <returns></returns>
    private SiteMapNode FindSiteMapNode(string rawUrl, SiteMapNode node)
    {
        // Matches either the app-relative url or its absolute form, ignoring case; the first match
        // in depth-first order wins.
        if (StringComparer.InvariantCultureIgnoreCase.Compare(node.Url, rawUrl) == 0 || StringComparer.InvariantCultureIgnoreCase.Compare(VirtualPathUtility.ToAbsolute(node.Url), rawUrl) == 0)
            return node;
        foreach (SiteMapNode childnode in node.ChildNodes)
        {
            SiteMapNode matchedNode = FindSiteMapNode(rawUrl,childnode);
            if (matchedNode != null)
                return matchedNode;
        }
        return null;
    }

    IDictionary<SiteMapNode, SiteMapNodeCollection> _oChildNodes;
    IDictionary<SiteMapNode, SiteMapNode> _oParentNodes;

    /// <summary>
    /// This cache is separate from the nodes' own ChildNodes, so it returns an empty collection for
    /// any node it has not seen.
    /// </summary>
    public override SiteMapNodeCollection GetChildNodes(SiteMapNode node)
    {
        SiteMapNodeCollection c;
        lock (_oChildNodes)
        {
            if (!_oChildNodes.TryGetValue(node, out c))
            {
                c = new SiteMapNodeCollection();
                _oChildNodes.Add(node, c);
            }
        }
        return c;
    }

    /// <summary>
    /// The root and any unknown node give null.
    /// </summary>
    public override SiteMapNode GetParentNode(SiteMapNode node)
    {
        SiteMapNode c;
        if (_oParentNodes.TryGetValue(node, out c))
            return c;
        return null;
        
    }

    protected override SiteMapNode GetRootNodeCore()
    {
        return _oRoot;
    }
}
