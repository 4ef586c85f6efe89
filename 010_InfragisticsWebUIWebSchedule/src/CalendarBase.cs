using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Resources;
using System.Drawing.Design;


namespace Infragistics.WebUI.WebSchedule
{
	/// <summary>
	/// Basic abstract calendar that serves as a base class for calendar controls.
	/// </summary>
	public abstract class CalendarBase : System.Web.UI.WebControls.WebControl
        , ICalendar
    {

		#region Properties (Public)

		#region Hidden


		/// <summary>
		/// Returns or sets the selected date.
		/// </summary>
		/// <remarks>
		/// <p class="body">Use the SelectedDate property to determine the date currently selected. This property is typically used to set the initial selected date. The SelectedDate property can be set to the current date using the <b>DateTime.Today</b> property.</p>
		/// </remarks>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual System.DateTime SelectedDate
		{
			get
			{
				// Read fresh on every call, so the value changes at midnight and never reflects an
				// assignment.
				return System.DateTime.Today;
			}
			// Ignores the assigned value; derived classes must override both accessors to keep a
			// selection.
			set
			{
			}
		}

		#endregion //Hidden

		#endregion // Properties (Public)
	
	}
}
