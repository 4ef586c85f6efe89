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
	/// Class for managing the rendering of the WebDialogActivator object.
	/// </summary>
	public class WebDialogActivatorRenderer:SmartRenderer
	{
		#region Private Members

		#endregion //Private Members

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="smartWebControl">Reference to the dialog activator control</param>
		public WebDialogActivatorRenderer(SmartWebControl smartWebControl) : base (smartWebControl)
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
			// Order matters: URL, caption, width, height, modality. The client reads them by
			// position. Null strings are sent as empty strings.
			if (((WebDialogActivator)smartWebControl).ContentUrl != null )
			{
				propertyList.Add(((WebDialogActivator)smartWebControl).ContentUrl.ToString());
			}
			else
			{
				propertyList.Add(string.Empty);
			}

			if (((WebDialogActivator)smartWebControl).Caption != null)
			{
				propertyList.Add(((WebDialogActivator)smartWebControl).Caption.ToString());
			}
			else
			{		
				propertyList.Add(string.Empty);
			}

			propertyList.Add(((WebDialogActivator)smartWebControl).FormWidth);
			propertyList.Add(((WebDialogActivator)smartWebControl).FormHeight);
			// The enum value is added as is, so how it is serialized depends on the base renderer.
			propertyList.Add(((WebDialogActivator)smartWebControl).Modality);
			
			base.RenderControlProperties(propertyList, buffer);
		}


		/// <summary>
		/// Called at the RenderBegin method to call Write method for the controls spanned in the UIE hierarchy.
		/// </summary>
		/// <param name="writer">The output that will be written to.</param>
		public override void RenderContents(HtmlTextWriter writer)
		{
		}

		#endregion //Base Class Overrides		

	}
}
