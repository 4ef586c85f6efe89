using System.Web;

namespace LANNEVEL.BrariZo.Web
{
	public static class HostHelper
	{
		/// <summary>
		/// "scheme://host[:port]" of the current request, the port left out when it is the
		/// scheme's default.
		/// </summary>
		public static string GetProtocolAndHost()
		{
			return HttpContext.Current.Request.Url.GetLeftPart(System.UriPartial.Authority);
		}
	}
}
