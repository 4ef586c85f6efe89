using System.Web;
using System.Web.Caching;
using LANNEVEL.BrariZo.Common;
using System.Security.Principal;
using System.Xml.XPath;
using System.Web.Security;
using System.Security.Authentication;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// Provides a site map based on Forum style newsgroups
	/// </summary>
	public class BrariZoForumSiteMapProvider : BrariZoSiteMapProvider
	{
		/// <summary>
		/// Implementation
		/// </summary>
		protected override NewsgroupType NewsgroupType
		{
			get { return NewsgroupType.Forum; }
		}

		/// <summary>
		/// Implementation
		/// </summary>
		protected override string RootNodeText
		{
			get { return "Forums"; }
		}

		/// <summary>
		/// Implementation
		/// </summary>
		protected override string RootNodeDescription
		{
			get { return "Forums"; }
		}
	}
}
