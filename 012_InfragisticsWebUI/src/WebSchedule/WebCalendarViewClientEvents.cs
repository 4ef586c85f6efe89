#region Using directives

using System;
using System.ComponentModel;
using System.Drawing.Design;

using Infragistics.WebUI.Design;
using Infragistics.WebUI.WebControls;

#endregion

namespace Infragistics.WebUI.WebSchedule
{
	/// <summary>
	/// Defines all the client events that should be exposed to the client programmer.
	/// </summary>
	public class WebCalendarViewClientEvents : SmartClientEvents
	{

        /// <summary>
        /// The editor is named by an assembly-qualified type string rather than a type reference,
        /// so this assembly needs no compile-time reference to the design assembly; the name must
        /// match that assembly's exact version and key, or the designer cannot find the editor.
        /// </summary>
        private const string clientEventEditor = "Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb";

        /// <summary>
        /// Each property below reads and writes its hook by a fixed index into this array, so the
        /// position of a name is what ties it to its property: index 0 is Initialize, up to index 6
        /// for MouseUp.
        /// </summary>
        private static readonly string[] clientNames = {
														   "initialize",
														   "navigate",
														   "renderday",
														   "click",
														   "dblclick",
														   "mousedown",
														   "mouseup"
	         										   };

		/// <summary>
		/// Internal so that only the owning calendar view control creates the collection; whether
		/// changes are kept in view state follows the trackViewState flag passed to the base class.
		/// </summary>
		internal WebCalendarViewClientEvents(object owner, bool trackViewState)
			: base(owner, trackViewState)
		{

		}


		#region Properties

		#region Initialize

		/// <summary>
		/// A function that should be called after the calendar view has initialized.
		/// </summary>
		[LocalizedDescription("LC_WebCalendarViewClientEvents_P_Initialize")]
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[Editor(clientEventEditor, typeof(UITypeEditor))]
		[ClientSideEventArguments ( "oCalendarView" )]
		public string Initialize
		{
			get
			{
				// An empty string is the default and means no function is hooked for this event,
				// which matches the DefaultValue attribute, so an unset hook is not persisted.
				return GetValue(clientNames[0], "");
			}
			set
			{
				SetValue(clientNames[0], value );
			}
		}

		#endregion

		#region Navigate

		/// <summary>
		/// A function that should be called when the calendar date is changed.
		/// </summary>
		[LocalizedDescription("LC_WebCalendarViewClientEvents_P_Navigate")]
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[Editor(clientEventEditor, typeof(UITypeEditor))]
		[ClientSideEventArguments ( "oCalendarView, oEvent, date" )]
		public string Navigate
		{
			get
			{
				return GetValue(clientNames[1],"");
			}
			set
			{
				SetValue(clientNames[1], value );
			}
		}

		#endregion

		#region RenderDay

		/// <summary>
		/// A function that should be called before displaying the date cell contents.
		/// </summary>
		[LocalizedDescription("LC_WebCalendarViewClientEvents_P_RenderDay")]
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[Editor(clientEventEditor, typeof(UITypeEditor))]
		[ClientSideEventArguments ( "oCalendarView, oEvent, day" )]
		public string RenderDay
		{
			get
			{
				// The day argument lets the client function change the contents of a cell before
				// it is drawn.
				return GetValue(clientNames[2],"");
			}
			set
			{
				SetValue(clientNames[2], value );
			}
		}

        #endregion

        #region Click

        /// <summary>
        /// A function that should be called when an element is clicked.
        /// </summary>
        [LocalizedDescription("LC_WebCalendarViewClientEvents_P_Click")]
        [NotifyParentProperty(true)]
        [DefaultValue("")]
        [Editor(clientEventEditor, typeof(UITypeEditor))]
        [ClientSideEventArguments("oCalendarView, oEvent, element")]
        public string Click
        {
            get
            {
                return GetValue(clientNames[3], "");
            }
            set
            {
                SetValue(clientNames[3], value);
            }
        }

        #endregion

        #region DblClick

        /// <summary>
        /// A function that should be called when an element is double clicked.
        /// </summary>
        [LocalizedDescription("LC_WebCalendarViewClientEvents_P_DblClick")]

        [NotifyParentProperty(true)]
        [DefaultValue("")]
        [Editor(clientEventEditor, typeof(UITypeEditor))]
        [ClientSideEventArguments("oCalendarView, oEvent, element")]
        public string DblClick
        {
            get
            {
                return GetValue(clientNames[4], "");
            }
            set
            {
                SetValue(clientNames[4], value);
            }
        }

        #endregion

        #region MouseDown

        /// <summary>
        /// A function that should be called when mouse down.
        /// </summary>
        [LocalizedDescription("LC_WebCalendarViewClientEvents_P_MouseDown")]

        [NotifyParentProperty(true)]
        [DefaultValue("")]
        [Editor(clientEventEditor, typeof(UITypeEditor))]
        [ClientSideEventArguments("oCalendarView, oEvent, element")]
        public string MouseDown
        {
            get
            {
                return GetValue(clientNames[5], "");
            }
            set
            {
                SetValue(clientNames[5], value);
            }
        }

        #endregion

        #region MouseUp

        /// <summary>
        /// A function that should be called when mouse up.
        /// </summary>
        [LocalizedDescription("LC_WebCalendarViewClientEvents_P_MouseUp")]
        [NotifyParentProperty(true)]
        [DefaultValue("")]
        [Editor(clientEventEditor, typeof(UITypeEditor))]
        [ClientSideEventArguments("oCalendarView, oEvent, element")]
        public string MouseUp
        {
            get
            {
                return GetValue(clientNames[6], "");
            }
            set
            {
                SetValue(clientNames[6], value);
            }
        }

        #endregion

		#endregion  //Properties

		/// <summary>
		/// Should return an ordered list (by name).
		/// </summary>
		/// <returns></returns>
		protected override string[] GetClientEventNameList()
		{
			// The index order here is the order the client script receives the hooks, so entries
			// must never be reordered or removed; add new events only at the end. The array itself
			// is returned, so a caller that writes into it changes the names for every instance.
			return clientNames;
		}

	}
}
