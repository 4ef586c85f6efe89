// Stands in for the vendor's WebNavBar control (Infragistics.WebUI.WebNavBar), compiled into part
// 011 so the commit's ClientSideEvents.cs builds: it only lends its view state to them. The
// navigation bar's rendering and client script are not rebuilt.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.WebNavBar
{
	public class WebNavBar : WebControl
	{
		internal StateBag GetVS()
		{
			return ViewState;
		}
	}
}
