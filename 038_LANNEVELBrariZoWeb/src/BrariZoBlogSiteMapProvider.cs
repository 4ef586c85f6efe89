using System.Web;
using System.Web.Caching;
using System.Security.Principal;
using System.Xml.XPath;
using LANNEVEL.BrariZo.Common;
using System.Web.Security;
using System.Security.Authentication;

namespace LANNEVEL.BrariZo.Web
{
	/// <summary>
	/// Provides a site map based on blogs
	/// </summary>
	public class BrariZoBlogSiteMapProvider : BrariZoSiteMapProvider
	{
		/// <summary>
		/// Implementation
		/// </summary>
		protected override NewsgroupType NewsgroupType
		{
			get { return NewsgroupType.Blog; }
		}

		/// <summary>
		/// Implementation
		/// </summary>
		protected override string RootNodeText
		{
			get { return "Blogs"; }
		}

		/// <summary>
		/// Implementation
		/// </summary>
		protected override string RootNodeDescription
		{
			get { return "Blogs"; }
		}
	}
}
