// Stands in for the vendor's WebDateChooser control and its ICalendar interface
// (Infragistics.WebUI.WebSchedule), compiled into part 010: a text box that posts a date. The
// vendor's drop-down calendar and client script are not rebuilt.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Infragistics.WebUI.WebSchedule
{
	public interface ICalendar
	{
		DateTime SelectedDate { get; set; }
	}

	/// <summary>A date box: renders the date as yyyy-MM-dd and reads back what the user posts.</summary>
	[ValidationProperty("Text")]
	public class WebDateChooser : WebControl, IPostBackDataHandler
	{
		private const string Format = "yyyy-MM-dd";

		public WebDateChooser() : base(HtmlTextWriterTag.Input)
		{
		}

		/// <summary>The chosen date (a DateTime), or DateTime.MinValue, the pages' "no date", when none is.</summary>
		public object Value
		{
			get { return ViewState["Value"] ?? DateTime.MinValue; }
			set { ViewState["Value"] = value; }
		}

		public string Text
		{
			get { return DateTime.MinValue.Equals(Value) ? string.Empty : ((DateTime)Value).ToString(Format, CultureInfo.InvariantCulture); }
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
			writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
			base.AddAttributesToRender(writer);
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string text = (postCollection[postDataKey] ?? string.Empty).Trim();
			DateTime date;
			object value = DateTime.MinValue;
			if (DateTime.TryParseExact(text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
				|| DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
				value = date;
			bool changed = !object.Equals(value, Value);
			Value = value;
			return changed;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}
	}
}
