// Stands in for the vendor's "smart" control framework (Infragistics.WebUI.WebControls): a web
// control keeping its properties and sub-objects in view state, its renderer and its client events.
// The vendor's client script that the renderer's output feeds is not rebuilt.
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Infragistics.WebUI.Shared;

namespace Infragistics.WebUI.WebControls
{
	public abstract class SmartWebControl : WebControl
	{
		protected SmartRenderer renderer;
		protected string clientScriptRegisterKey;
		protected string javaScriptFile;
		protected string defaultJavaScriptFileName;
		protected string resourceJavaScript;

		private Hashtable subObjects = new Hashtable();

		protected abstract SmartRenderer CreateRenderer();

		protected void EnsureRenderer()
		{
			if (renderer == null)
				renderer = CreateRenderer();
		}

		public virtual Type GetControlType()
		{
			return GetType();
		}

		protected virtual IStateManager CreateSubObject(string id)
		{
			return null;
		}

		protected IStateManager GetSubObject(string id)
		{
			return (IStateManager)subObjects[id];
		}

		protected void SetSubObject(string id, IStateManager value)
		{
			subObjects[id] = value;
		}

		protected string GetValue(string id, string defaultValue)
		{
			return (string)GetValue(id, (object)defaultValue);
		}

		protected int GetValue(string id, int defaultValue)
		{
			return (int)GetValue(id, (object)defaultValue);
		}

		protected bool GetValue(string id, bool defaultValue)
		{
			return (bool)GetValue(id, (object)defaultValue);
		}

		protected object GetValue(string id, object defaultValue)
		{
			return ViewState[id] ?? defaultValue;
		}

		protected void SetValue(string id, object value)
		{
			ViewState[id] = value;
		}

		protected override void LoadViewState(object savedState)
		{
			object[] state = (object[])savedState;
			base.LoadViewState(state[0]);
			Hashtable subStates = (Hashtable)state[1];
			foreach (DictionaryEntry entry in subStates)
			{
				IStateManager sub = GetSubObject((string)entry.Key) ?? CreateSubObject((string)entry.Key);
				if (sub != null)
					sub.LoadViewState(entry.Value);
			}
		}

		protected override object SaveViewState()
		{
			Hashtable subStates = new Hashtable();
			foreach (DictionaryEntry entry in subObjects)
			{
				object s = ((IStateManager)entry.Value).SaveViewState();
				if (s != null)
					subStates[entry.Key] = s;
			}
			return new object[] { base.SaveViewState(), subStates };
		}
	}

	public abstract class SmartRenderer
	{
		protected SmartWebControl smartWebControl;

		protected SmartRenderer(SmartWebControl smartWebControl)
		{
			this.smartWebControl = smartWebControl;
		}

		protected Page Page
		{
			get { return smartWebControl.Page; }
		}

		protected virtual void InitializeStyles(StyleRepository styles)
		{
		}

		/// <summary>Writes the client properties, each followed by a comma.</summary>
		protected virtual void RenderControlProperties(ArrayList propertyList, StringBuilder buffer)
		{
			foreach (object value in propertyList)
			{
				if (value is string)
					buffer.Append('"').Append(HttpUtility.JavaScriptStringEncode((string)value)).Append('"');
				else if (value is bool)
					buffer.Append((bool)value ? "true" : "false");
				else if (value is Enum)
					buffer.Append(Convert.ToInt32(value));
				else
					buffer.Append(value);
				buffer.Append(',');
			}
		}

		public virtual void RenderContents(HtmlTextWriter writer)
		{
		}

		public virtual void PreRender()
		{
		}

		/// <summary>The hidden field that the client posts the control's state in.</summary>
		public void RenderPostDataField(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, smartWebControl.UniqueID);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
		}

		/// <summary>The script that creates the control's client object from its properties.</summary>
		public void RenderControlCreate(HtmlTextWriter writer, string controlType)
		{
			StringBuilder props = new StringBuilder();
			// The list passed in is always empty, so the array stays empty unless an override
			// writes to the buffer itself.
			RenderControlProperties(new ArrayList(), props);
			if (props.Length > 0)
				props.Length--;
			// Only declares a variable holding the property array; nothing here builds a client
			// object from it, which the vendor's renderer does through its client script.
			writer.Write("<script type=\"text/javascript\">var " + smartWebControl.ClientID + "_props=[" + props + "];</script>");
		}
	}

	/// <summary>Names of client functions handling a control's client events.</summary>
	public abstract class SmartClientEvents : IStateManager
	{
		private StateBag viewState = new StateBag();
		private object owner;

		protected SmartClientEvents(object owner, bool trackViewState)
		{
			this.owner = owner;
			if (trackViewState)
				((IStateManager)viewState).TrackViewState();
		}

		protected abstract string[] GetClientEventNameList();

		protected string GetValue(string name, string defaultValue)
		{
			return (string)viewState[name] ?? defaultValue;
		}

		protected void SetValue(string name, string value)
		{
			viewState[name] = value;
		}

		bool IStateManager.IsTrackingViewState
		{
			get { return ((IStateManager)viewState).IsTrackingViewState; }
		}

		void IStateManager.LoadViewState(object state)
		{
			((IStateManager)viewState).LoadViewState(state);
		}

		object IStateManager.SaveViewState()
		{
			return ((IStateManager)viewState).SaveViewState();
		}

		void IStateManager.TrackViewState()
		{
			((IStateManager)viewState).TrackViewState();
		}
	}
}
