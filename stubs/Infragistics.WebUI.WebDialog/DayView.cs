// Stands in for the vendor's WebDayView control, its render context and frame element
// (Infragistics.WebUI.WebSchedule) and the dialog modality enum
// (Infragistics.WebUI.WebSchedule.Design); compiled into part 012 so the commit's WebSchedule and
// WebDialog pieces build. Only what they use is here; the schedule views are not rebuilt.
using System;
using System.Web.UI;
using Infragistics.Shared;
using Infragistics.WebUI.Shared.Render;
using Infragistics.WebUI.WebControls;
using Style = Infragistics.WebUI.Shared.Style;

namespace Infragistics.WebUI.WebSchedule.Design
{
	public enum DialogModality { SingleInstanceModal, Modal, Modeless }
}

namespace Infragistics.WebUI.WebSchedule
{
	public enum TimeSlotInterval { FiveMinutes = 5, TenMinutes = 10, FifteenMinutes = 15, ThirtyMinutes = 30, SixtyMinutes = 60 }
	public enum NavigationAnimation { None, Scroll }

	public class WebDayView : SmartWebControl
	{
		public Style CaptionHeaderStyle { get; } = new Style();
		public Style DayHeaderStyle { get; } = new Style();
		public Style WorkingTimeSlotStyle { get; } = new Style();
		public Style NonWorkingTimeSlotStyle { get; } = new Style();
		public Style TodayHeaderStyle { get; } = new Style();
		public Style TimeSlotLabelStyle { get; } = new Style();
		public Style TimeSlotLabelMinutesStyle { get; } = new Style();
		public Style AllDayEventAreaStyle { get; } = new Style();
		public Style AllDayEventAreaSelectedStyle { get; } = new Style();
		public Style AllDayEventStyle { get; } = new Style();
		public Style AllDayEventSelectedStyle { get; } = new Style();
		public Style AppointmentStyle { get; } = new Style();
		public Style ActivityEdgeStyle { get; } = new Style();
		public Style ActivityEdgeLeftStyle { get; } = new Style();
		public Style ActivityHoverStyle { get; } = new Style();
		public Style SelectedAppointmentStyle { get; } = new Style();
		public Style ActivityEdgeBusyStyle { get; } = new Style();
		public Style ActivityEdgeTentativeStyle { get; } = new Style();
		public Style ActivityEdgeOutofOfficeStyle { get; } = new Style();
		public Style ActivityEdgeFreeStyle { get; } = new Style();
		public Style NavigationButtonStyle { get; } = new Style();

		public Control WebScheduleInfo { get; set; }
		public int ActivityHeightMinimum { get; set; }
		public int ActivityWidthMinimum { get; set; }
		public TimeSlotInterval TimeSlotInterval { get; set; } = TimeSlotInterval.ThirtyMinutes;
		public NavigationAnimation NavigationAnimation { get; set; }
		public bool EnableActivityMoving { get; set; }
		public bool EnableActivityResizing { get; set; }
		public bool EnableAutoActivityDialog { get; set; }
		public bool EnableInPlaceActivityEditing { get; set; }
		public bool CaptionHeaderVisible { get; set; } = true;
		public int ScrollPosition { get; set; }

		protected override SmartRenderer CreateRenderer()
		{
			return new WebDayViewRenderer(this);
		}
	}

	/// <summary>What one rendering of a day view needs: its days and time slots.</summary>
	internal class DayViewRenderContext
	{
		internal DayViewRenderContext(WebDayView view, WebDayViewRenderer renderer)
		{
			View = view;
			DateTime today = DateTime.Today;
			// Only today is shown in this stub, whereas the vendor day view takes its visible days
			// from its schedule info.
			VisibleDays = new SmartDate[] { new SmartDate { Year = today.Year, Month = today.Month, Day = today.Day } };
			ChildSlots = 24 * 60 / (int)view.TimeSlotInterval;
			StartWorkingSlot = 9 * 60 / (int)view.TimeSlotInterval;
		}

		internal WebDayView View { get; private set; }
		internal SmartDate[] VisibleDays { get; private set; }
		internal int ChildSlots { get; private set; }
		internal int StartWorkingSlot { get; private set; }
	}

	/// <summary>The outer frame of a day view.</summary>
	internal class DayViewFrameUie : IUIHierarchyNode
	{
		private DayViewRenderContext context;

		internal DayViewFrameUie(DayViewRenderContext context, object parent, out IUIHierarchyNode node)
		{
			this.context = context;
			node = this;
		}

		/// <summary>
		/// Writes only an empty div with the view's client id, whereas the vendor day view renders
		/// its headers, time slots and appointments.
		/// </summary>
		internal void Render(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Id, context.View.ClientID);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			writer.RenderEndTag();
		}
	}
}
