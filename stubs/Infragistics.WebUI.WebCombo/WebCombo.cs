// Stands in for the vendor's WebCombo control (Infragistics.WebUI.WebCombo), compiled into part
// 009 so the commit's DropDownLayout builds: a combo holds its drop-down grid and render settings.
// The combo's rendering and client script are not rebuilt.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.WebCombo
{
	/// <summary>The combo's drop-down grid and size settings.</summary>
	internal class RenderProps
	{
		internal Infragistics.WebUI.UltraWebGrid.UltraWebGrid grid = new Infragistics.WebUI.UltraWebGrid.UltraWebGrid();
		internal string BaseTableName;
		internal string Version;
		internal Unit DropdownHeight;
		internal Unit DropdownWidth;
	}

	public class WebCombo : WebControl
	{
		private DropDownLayout layout = new DropDownLayout(new RenderProps());

		public DropDownLayout DropDownLayout
		{
			get { return layout; }
		}
	}
}
