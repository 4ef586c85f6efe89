// Stands in for the vendor's WebMaskEdit control (Infragistics.WebUI.WebDataInput): a text box
// whose Value is its text without the blanks that pad the mask's fields (so "192.168.  0.  1"
// reads as "192.168.0.1"). The vendor's mask-enforcing client script is not rebuilt.
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.WebDataInput
{
	public class WebMaskEdit : TextBox
	{
		public object Value
		{
			get { return Text.Replace(" ", string.Empty); }
		}
	}
}
