using System;
using System.Collections;
using System.Text;	
using System.Web;
using System.Web.UI;
using Infragistics.Shared;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.Shared.Render;
using Infragistics.WebUI.Shared.MultiPagedRendering;
using Infragistics.WebUI.WebSchedule.Design;
using Infragistics.WebUI.WebControls;

namespace Infragistics.WebUI.WebSchedule
{
	/// <summary>
	/// Class for managing the rendering of the the WebDayView object.
	/// </summary>
	public class WebDayViewRenderer : SmartRenderer
	{
		#region Private Members

		// context information for rendering
		private DayViewRenderContext context;
		/// <summary>
		/// Once set, this flag is never cleared in the code shown, so every later Context read
		/// builds a new context.
		/// </summary>
		private bool resetContext;

		#endregion //Private Members

		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="view">The WebDayView object to render.</param>
		public WebDayViewRenderer(WebDayView view) : base(view)
		{
		}

		#endregion //Constructor

		#region Private Properties

		/// <summary>
		/// Returns the WebDayView object being rendered.
		/// </summary>
		private WebDayView View
		{
			get
			{
				return this.smartWebControl as WebDayView;
			}
		}
		
		/// <summary>
		/// Returns the rendering context.
		/// </summary>
		private DayViewRenderContext Context
		{
			get
			{
				// The context is built lazily, and rebuilt on every access after the first render
				// because resetContext stays true.
				if (this.context == null || this.resetContext) 
					this.context = new DayViewRenderContext(this.View, this);
				return this.context;		
			}
		}

		#endregion


		#region Base Class Overrides

		/// <summary>
		/// called to initialize all the styles.
		/// </summary>
		/// <param name="styles">repository for styles</param>
		protected override void InitializeStyles(StyleRepository styles)
		{
			WebDayView sd = this.View;
			// The third argument is passed to the repository with each style; the values here
			// range from 0 to 20.
			styles.AddStyle(sd, sd.CaptionHeaderStyle, 0);
			styles.AddStyle(sd, sd.DayHeaderStyle, 0);
			styles.AddStyle(sd, sd.WorkingTimeSlotStyle, 1);
			styles.AddStyle(sd, sd.NonWorkingTimeSlotStyle, 0);
			styles.AddStyle(sd, sd.TodayHeaderStyle, 10);
			styles.AddStyle(sd, sd.TimeSlotLabelStyle, 0);
			styles.AddStyle(sd, sd.TimeSlotLabelMinutesStyle, 10);
			styles.AddStyle(sd, sd.AllDayEventAreaStyle, 5);
			styles.AddStyle(sd, sd.AllDayEventAreaSelectedStyle, 12);
			styles.AddStyle(sd, sd.AllDayEventStyle, 5);
			styles.AddStyle(sd, sd.AllDayEventSelectedStyle, 15);
			styles.AddStyle(sd, sd.AppointmentStyle, 5);
			// ActivityEdgeStyle is registered twice with the same value.
			styles.AddStyle(sd, sd.ActivityEdgeStyle, 5);
			styles.AddStyle(sd, sd.ActivityEdgeStyle, 5);
			styles.AddStyle(sd, sd.ActivityEdgeLeftStyle, 5);
			styles.AddStyle(sd, sd.ActivityHoverStyle, 12);
			styles.AddStyle(sd, sd.SelectedAppointmentStyle, 20);
			styles.AddStyle(sd, sd.ActivityEdgeBusyStyle, 15);
			styles.AddStyle(sd, sd.ActivityEdgeTentativeStyle, 15);
			styles.AddStyle(sd, sd.ActivityEdgeOutofOfficeStyle, 15);
			styles.AddStyle(sd, sd.ActivityEdgeFreeStyle, 15);
			styles.AddStyle(sd, sd.NavigationButtonStyle, 15);


			// The view's own styles are added before the base class registers its styles.
			base.InitializeStyles(styles);
		}

		/// <summary>
		/// Called to initialize the control properties.
		/// </summary>
		/// <param name="propertyList">Arraylist containing the properties.</param>
		/// <param name="buffer">Buffer that will be written to the client.</param>
		protected override void RenderControlProperties(ArrayList propertyList, StringBuilder buffer)
		{
			// The order of entries in propertyList is the order the client script reads them, so
			// adding, removing or reordering an entry shifts every value after it.
			WebDayView view = this.View;
			propertyList.Add(view.WebScheduleInfo.ClientID);

			StringBuilder daySbuf = new StringBuilder();
			// Each day is written as year-month-day, with days joined by "-", so the client splits
			// the string into groups of three. For example, 5 Mar 2006 and 6 Mar 2006 give
			// "2006-2-5-2006-2-6".
			for ( int i = 0; i < this.Context.VisibleDays.Length; i++ ) 
			{
				SmartDate day = this.Context.VisibleDays[i];
				if ( i > 0 )
					daySbuf.Append( "-" );
				// The month is sent zero-based, so March is written as 2, to match JavaScript Date
				// months.
				daySbuf.Append( day.Year ).Append( "-" )
					.Append( day.Month - 1 ).Append( "-" )
					.Append( day.Day );
			}
			propertyList.Add( daySbuf.ToString() );

			propertyList.Add(view.ActivityHeightMinimum);
			propertyList.Add(view.ActivityWidthMinimum);
			propertyList.Add((int)view.TimeSlotInterval);
			propertyList.Add(this.Context.ChildSlots);
			propertyList.Add(this.Context.View.ScrollPosition);
			propertyList.Add(this.Context.StartWorkingSlot);
			// Two false flags and a zero are sent as fixed values in these slots.
			propertyList.Add(false);
			propertyList.Add(false);
			propertyList.Add(0);
			// This is one day in milliseconds: 24*60*60*1000 = 86,400,000.
			propertyList.Add(24*60*60*1000);
			propertyList.Add(view.EnableActivityMoving);
			propertyList.Add(view.EnableActivityResizing);
			propertyList.Add(view.EnableAutoActivityDialog);
			propertyList.Add(view.EnableInPlaceActivityEditing);
			propertyList.Add(view.Enabled);

			// Appointment styles
			propertyList.Add(view.ActivityHoverStyle);
			propertyList.Add(view.AllDayEventAreaSelectedStyle);
			propertyList.Add(view.AllDayEventSelectedStyle);
			propertyList.Add(view.ActivityEdgeBusyStyle);
			propertyList.Add(view.ActivityEdgeTentativeStyle);
			propertyList.Add(view.ActivityEdgeOutofOfficeStyle);
			propertyList.Add(view.ActivityEdgeFreeStyle);
			propertyList.Add(view.SelectedAppointmentStyle);
			propertyList.Add(view.CaptionHeaderVisible);
			propertyList.Add((int)view.NavigationAnimation );

			base.RenderControlProperties(propertyList, buffer);
		}

		#endregion //Base Class Overrides


		#region Internal Methods

        /// <summary>
        /// Returns client-side properties as a string.
        /// </summary>
        /// <returns>Property values.</returns>
        internal string GetControlProps()
        {
            ArrayList controlProps = new ArrayList();
            StringBuilder propsBuffer = new StringBuilder("");
            RenderControlProperties(controlProps, propsBuffer);
            // Strips the last comma the base class writes, so the string can be embedded as an
            // argument list. If the buffer holds no comma, LastIndexOf returns -1 and Remove
            // throws.
            propsBuffer.Remove(propsBuffer.ToString().LastIndexOf(","), 1);
            return propsBuffer.ToString();
        }

		/// <summary>
		/// called initialize all the styles.
		/// </summary>
		/// <param name="styles">repository for styles</param>
		internal void initStyles(StyleRepository styles)
		{
			InitializeStyles(styles);
		}

		#endregion //Internal Methods

		#region Public Methods

		/// <summary>
		/// Renders the contents of the Web DayView.
		/// </summary>
		/// <param name="writer">The output stream that renders HTML content on the client.</param>
		public override void RenderContents(HtmlTextWriter writer)
		{
			IUIHierarchyNode node = null;
			// The frame element is built from the current context before the flag is set, so this
			// render still uses the context that was built lazily.
			DayViewFrameUie frameUie = new DayViewFrameUie(this.Context, null, out node);
			// Set before rendering so that any later Context access builds a fresh context from
			// the view.
			this.resetContext = true;
			frameUie.Render(writer);
		}


		#endregion //Public Methods


	}
}
