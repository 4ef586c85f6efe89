using System.Collections;
using System.Text;	
using System.Web;
using System.Web.UI;
using Infragistics.Shared;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.Shared.Render;
using Infragistics.WebUI.Shared.MultiPagedRendering;
using Infragistics.WebUI.WebControls;

namespace Infragistics.WebUI.WebDialog
{
	/// <summary>
	/// Class for managing the rendering of the WebDialogManager object.
	/// </summary>
	public class WebDialogManagerRenderer:SmartRenderer
	{
		#region Private Members
		

		#endregion //Private Members

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="smartWebControl">Reference to the dialog manager control</param>
		public WebDialogManagerRenderer(SmartWebControl smartWebControl) : base (smartWebControl)
		{
		}

		#endregion //Constructor

		#region Base Class Overrides

		/// <summary>
		/// This method is called to resolve all the properties.
		/// </summary>
		/// <param name="propertyList">ArrayList of properties that will be rendered client-side.</param>
		/// <param name="buffer">The buffer that will be written to.</param>
		protected override void RenderControlProperties(ArrayList propertyList, StringBuilder buffer)
		{
			// Values go out in a fixed order, URL, caption, width, height, modality, which the
			// client reads by position. Null text is sent as an empty string.
			if (((WebDialogManager)smartWebControl).ContentUrl != null )
			{
				propertyList.Add(((WebDialogManager)smartWebControl).ContentUrl.ToString());
			}
			else
			{
				propertyList.Add(string.Empty);
			}

			if (((WebDialogManager)smartWebControl).Caption != null)
			{
				propertyList.Add(((WebDialogManager)smartWebControl).Caption.ToString());
			}
			else
			{		
				propertyList.Add(string.Empty);
			}

			propertyList.Add(((WebDialogManager)smartWebControl).FormWidth);
			propertyList.Add(((WebDialogManager)smartWebControl).FormHeight);
			propertyList.Add(((WebDialogManager)smartWebControl).Modality);
			
			base.RenderControlProperties(propertyList, buffer);
		}


		/// <summary>
		/// Called at the RenderBegin method to call Write method for the controls spanned in the UIE hierarchy.
		/// </summary>
		/// <param name="writer">The output that will be written to.</param>
		public override void RenderContents(HtmlTextWriter writer)
		{
			// The placeholder text appears only when the page is sited in a designer in design
			// mode. At run time nothing is written.
			if ( this.Page.Site != null && this.Page.Site.DesignMode ) 
			{
				writer.Write( "WebDialogManager" );
			}
		}

		#endregion //Base Class Overrides
	}
}
