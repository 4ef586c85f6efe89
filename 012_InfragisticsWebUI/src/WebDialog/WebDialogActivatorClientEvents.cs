using System;
using Infragistics.Shared;
using Infragistics.WebUI.WebControls;
using System.ComponentModel;


namespace Infragistics.WebUI.WebDialog
{

	/// <summary>
	/// Encapsulates client-side events resulting from interactions with the WebDialogActivator control.
	/// </summary>
	public class WebDialogActivatorClientEvents : SmartClientEvents
	{
		internal WebDialogActivatorClientEvents( object owner, bool trackViewState ) : base( owner, trackViewState ) 
		{ 
		}


        #region Public Properties

        /// <summary>
		/// Sets or gets the name of the client-side function or event handler that is called when the Dialog is loading.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LC_WebDialogActivator_P_DialogLoading")]
		[NotifyParentProperty(true)]
		public String DialogLoading
		{
			// An unset handler reads as an empty string.
			get{ return GetValue(clientNames[0], string.Empty );}
			set{ SetValue(clientNames[0], value );}
		}

		/// <summary>
		/// Sets or gets the name of the client-side function or event handler that is called when the Dialog is loaded.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LC_WebDialogActivator_P_DialogLoaded")]
		[NotifyParentProperty(true)]
		public String DialogLoaded
		{
			get{ return GetValue(clientNames[1], string.Empty );}
			set{ SetValue(clientNames[1], value );}
		}

		/// <summary>
		/// Sets or gets the name of the client-side function or event handler that is called as the data is being validated before closing the Dialog.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LC_WebDialogActivator_P_DialogValidating")]
		[NotifyParentProperty(true)]
		public String DialogValidating
		{
			get{ return GetValue(clientNames[2], string.Empty );}
			set{ SetValue(clientNames[2], value );}
		}

		/// <summary>
		/// Sets or gets the name of the client-side function or event handler that is called after the data is validated before closing the Dialog.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LC_WebDialogActivator_P_DialogValidated")]
		[NotifyParentProperty(true)]
		public String DialogValidated
		{
			get{ return GetValue(clientNames[3], string.Empty );}
			set{ SetValue(clientNames[3], value );}
		}

		/// <summary>
		/// Sets or gets the name of the client-side function or event handler that is called right before the Web Dialog is going to close.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LC_WebDialogActivator_P_DialogClosing")]
		[NotifyParentProperty(true)]
		public String DialogClosing
		{
			get{ return GetValue(clientNames[4], string.Empty );}
			set{ SetValue(clientNames[4], value );}
		}

		/// <summary>
		/// Sets or gets the name of the client-side function or event handler that is called right after the Web Dialog is closed.
		/// </summary>
		[DefaultValue("")]
		[LocalizedDescription("LC_WebDialogActivator_P_DialogClosed")]
		[NotifyParentProperty(true)]
		public String DialogClosed
		{
			get{ return GetValue(clientNames[5], string.Empty );}
			set{ SetValue(clientNames[5], value );}
		}

        #endregion //Public Properties

        /// <summary>
        /// Property N uses entry N. These names are mixed case, unlike the lower-case names used by
        /// the day-view events.
        /// </summary>
        private static readonly string[] clientNames = {"DialogLoading", 
									"DialogLoaded", 
									"DialogValidating",
									"DialogValidated",
									"DialogClosing", 
									"DialogClosed"};

        #region Protected Methods
        /// <summary>
        /// Method is called from base class to retrieve all Client Side Events
        /// </summary>
        /// <returns>A Sting[] that contains client-side events for the child property</returns>
        protected override string[] GetClientEventNameList()
        {

            // Returns the shared static array, not a copy.
            return (string[])clientNames;
        }

        #endregion //Protected Methods
    }
}
