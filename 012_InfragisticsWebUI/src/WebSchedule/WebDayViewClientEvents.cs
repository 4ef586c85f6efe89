using System;
using Infragistics.Shared;
using Infragistics.WebUI.WebControls;
using Infragistics.WebUI.Design;
using System.Web.UI;
using System.Drawing.Design;
using System.ComponentModel;

namespace Infragistics.WebUI.WebSchedule
{
	/// <summary>
	/// Encapsulates client-side events resulting from interactions with the Web Day View control.
	/// </summary>
	public class WebDayViewClientEvents : SmartClientEvents
	{
		/// <summary>
		/// The owner and the view-state tracking flag are handed straight to the base class, which
		/// stores the event handler strings.
		/// </summary>
		internal WebDayViewClientEvents( object owner, bool trackViewState ) : base( owner, trackViewState ) 
		{ 
		}


		#region Public properties

		/// <summary>
		/// Gets or sets the client-side script to execute when the Web Day View object is initialized.
		/// </summary>
		[LocalizedDescription("LC_WebDayViewClientEvents_P_Initialize")]
		[Editor("Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
		[DefaultValue("")]
		[ClientSideEventArguments("oDayView")]
		[NotifyParentProperty( true )]
		public string Initialize
		{
			// An unset handler reads as an empty string, matching the DefaultValue attribute so
			// the designer does not persist it.
			get{ return base.GetValue(clientNames[0], string.Empty );}
			set{ base.SetValue(clientNames[0], value );}
		}
		
		/// <summary>
		/// Gets or sets the client-side script to execute when the Web Day View object's date is navigated to next.
		/// </summary>
		[LocalizedDescription("LC_WebDayViewClientEvents_P_NavigateNext")]
		[Editor("Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
		[DefaultValue("")]
		[ClientSideEventArguments("oDayView, oEvent, numberOfDays")]
		[NotifyParentProperty( true )]
		public string NavigateNext
		{
			// Uses slot 1 of clientNames; the NavigatePrevious property below uses slot 2 with the
			// same argument list.
			get{ return base.GetValue(clientNames[1], string.Empty );}
			set{ base.SetValue(clientNames[1], value );}
		}

		/// <summary>
		/// Gets or sets the client-side script to execute when the Web Day View object's date is navigated to previous.
		/// </summary>
		[LocalizedDescription("LC_WebDayViewClientEvents_P_NavigatePrevious")]
		[Editor("Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
		[DefaultValue("")]
		[ClientSideEventArguments("oDayView, oEvent, numberOfDays")]
		[NotifyParentProperty( true )]
		public string NavigatePrevious
		{
			get{ return base.GetValue(clientNames[2], string.Empty );}
			set{ base.SetValue(clientNames[2], value );}
		}

		/// <summary>
		/// Gets or sets the client-side script to execute when the user clicks the Web Day View object.
		/// </summary>
		[LocalizedDescription("LC_WebDayViewClientEvents_P_Click")]
		[Editor("Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
		[DefaultValue("")]
		[ClientSideEventArguments("oDayView, oEvent, element")]
		[NotifyParentProperty( true )]
		public string Click
		{
			// Click, DblClick, MouseDown and MouseUp all pass the same three client arguments and
			// differ only in their clientNames slot.
			get{ return base.GetValue(clientNames[3], string.Empty );}
			set{ base.SetValue(clientNames[3], value );}
		}

		/// <summary>
		/// Gets or sets the client-side script to execute when the user double clicks the Web Day View object.
		/// </summary>
		[LocalizedDescription("LC_WebDayViewClientEvents_P_DblClick")]
		[Editor("Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
		[DefaultValue("")]
		[ClientSideEventArguments("oDayView, oEvent, element")]
		[NotifyParentProperty( true )]
		public string DblClick
		{
			get{ return base.GetValue(clientNames[4], string.Empty );}
			set{ base.SetValue(clientNames[4], value );}
		}
		
		/// <summary>
		/// Gets or sets the client-side script to execute when the user presses the mouse button down over the Web Day View object.
		/// </summary>
		[LocalizedDescription("LC_WebDayViewClientEvents_P_MouseDown")]
		[Editor("Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
		[DefaultValue("")]
		[ClientSideEventArguments("oDayView, oEvent, element")]
		[NotifyParentProperty( true )]
		public string MouseDown
		{
			get{ return base.GetValue(clientNames[5], string.Empty );}
			set{ base.SetValue(clientNames[5], value );}
		}
		
		/// <summary>
		/// Gets or sets the client-side script to execute when the user releases the mouse button over the Web Day View object.
		/// </summary>
		[LocalizedDescription("LC_WebDayViewClientEvents_P_MouseUp")]
		[Editor("Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
		[DefaultValue("")]
		[ClientSideEventArguments("oDayView, oEvent, element")]
		[NotifyParentProperty( true )]
		public string MouseUp
		{
			get{ return base.GetValue(clientNames[6], string.Empty );}
			set{ base.SetValue(clientNames[6], value );}
		}

        #endregion //Public properties

        /// <summary>
        /// The position of each name is fixed: property N reads and writes clientNames[N], so
        /// reordering or inserting entries changes which handler each property maps to.
        /// </summary>
        private static readonly string[] clientNames = {"initialize", 
						   "navigatenext", 
						   "navigateprevious",
						   "click", 
						   "dblclick", 
						   "mousedown", 
						   "mouseup"};

        #region Protected Methods
        /// <summary>
        /// Method is called from base class to retrieve all Client Side Events
        /// </summary>
        /// <returns>A Sting[] that contains client-side events for the child property</returns>
        protected override string[] GetClientEventNameList()
        {

            // Returns the shared static array itself, so a caller that writes into it changes the
            // names for every instance.
            return (string[])clientNames;
        }

        #endregion //Protected Methods
    }
}
