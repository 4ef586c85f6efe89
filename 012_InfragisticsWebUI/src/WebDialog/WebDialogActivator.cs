using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using Infragistics.Shared;
using Infragistics.WebUI;
using Infragistics.WebUI.WebSchedule.Design;
using Infragistics.WebUI.WebControls;

namespace Infragistics.WebUI.WebDialog
{
	/// <summary>
	/// Represents a collection of WebDialog objects within a WebDialogs collection.
	/// </summary>
	[
		 ParseChildren(true),
		 ToolboxData("<{0}:WebDialogActivator runat=server></{0}:WebDialogActivator>"),
		 ToolboxItem(false)
		, DefaultProperty("")
		, DefaultEvent("")
	]
	internal class WebDialogActivator : SmartWebControl
	{
		#region Base Class Overrides

		/// <summary>
		/// Creates a sub-object that is part of this object's view state.
		/// </summary>
		/// <param name="id">The property name for the sub-object.</param>
		/// <returns>The newly created sub-object.</returns>
		protected override IStateManager CreateSubObject(string id)
		{
			// View-state restore asks for the sub-object by name. Returning the lazily created
			// property ties the restored state to the same instance the page uses.
			if (id == "ClientEvents")
				return ClientEvents;

			return base.CreateSubObject(id);
		}
				
		#endregion //Base Class Overrides
		#region Private Members

		// IDs for the properties used in the ViewState of webcontrol
		private const string ContentUrlId = "ContentUrl";
		private const string NameId = "Name";
		private const string CaptionId = "Caption";
		private const string FormWidthId = "FormWidth";
		private const string FormHeightId = "FormHeight";
		private const string ModalityId = "Modality";

		//defaultValues of properties
		private string defaultContentUrl;
		private string defaultName;
		private string defaultCaption;
		private int defaultFormWidth;
		private int defaultFormHeight;
		/// <summary>
		/// Modality is the only property with a non-default fallback; the other defaults are null
		/// or 0.
		/// </summary>
		private DialogModality defaultModality = DialogModality.SingleInstanceModal;

		#endregion //Private Members

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the WebDialogs class.
		/// </summary>
		public WebDialogActivator()
		{
			// The register key, script file name and embedded resource name are used by the base
			// class to emit the dialog's client script once per page.
			this.clientScriptRegisterKey = "ig_webdialog";
			this.javaScriptFile = "ig_webdialog.js";
			this.defaultJavaScriptFileName = "";
            this.resourceJavaScript = "Infragistics.WebUI.WebSchedule.js.ig_webdialog.js";
		}

		#endregion //Constructor
		#region Base Class Overrides

		/// <summary>
		/// Called to create the renderer for the current smart web control.
		/// </summary>
		/// <returns>The newly created renderer.</returns>
		protected override SmartRenderer CreateRenderer()
		{
			return new WebDialogActivatorRenderer(this);
		}

		/// <summary>
		/// Handle the pre-render event of the WebDialog.
		/// </summary>
		/// <param name="e">Arguments for the event.</param>
		protected override void OnPreRender(EventArgs e)
		{
			// The base pre-render runs first, and the renderer is then created if needed before
			// its PreRender is called.
			base.OnPreRender(e);
			EnsureRenderer();
			renderer.PreRender();
		}

		/// <summary>
		/// Called when the server control renders its content to the client, 
		/// usually to register postback objects.
		/// </summary>
		/// <param name="writer">The HtmlWriter being used to render content to the client.</param>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			EnsureRenderer();
			// The contents are written first, then the client-side creation script, then the
			// post-data field. The manager control writes them in a different order.
			renderer.RenderContents(writer);
			renderer.RenderControlCreate(writer, "WebDialogActivator");
			renderer.RenderPostDataField(writer);
		}

		#endregion //Base Class Overrides

		#region Public Properties

		/// <summary>
		/// Get or Set ClientEvents for the control.
		/// </summary>
		[
		TypeConverter(typeof(ExpandableObjectConverter)),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty( true )
		, LocalizedDescription("LC_WebDialogActivator_P_ClientEvents")
		]
		public WebDialogActivatorClientEvents ClientEvents
		{
			get
			{
				// The events object is created on first access and stored as a sub-object. It
				// starts tracking view state if the control already is, so changes made after that
				// are kept.
				WebDialogActivatorClientEvents e = base.GetSubObject( "ClientEvents" ) as WebDialogActivatorClientEvents;
				if ( e == null )
				{
					e = new WebDialogActivatorClientEvents( this , this.IsTrackingViewState);
					base.SetSubObject( "ClientEvents", e );
				}
				return e;
			}
		}

		/// <summary>
		/// Gets or sets the URL to be displayed in the WebDialog.
		/// </summary>
		[LocalizedCategory("Behavior") 
		,LocalizedDescription("LC_WebDialogActivator_P_ContentUrl") 
		,NotifyParentProperty(true)
		]
		public String ContentUrl
		{
			get
			{
				// An unset ContentUrl returns defaultContentUrl, which is never assigned here and
				// so is null. The renderer sends that as an empty string.
				return GetValue(ContentUrlId, defaultContentUrl);
			}
			set
			{
				SetValue(ContentUrlId, value);
			}
		}

		/// <summary>
		/// Gets or sets the name of the WebDialog.
		/// </summary>
		[LocalizedCategory("Appearance")
		,LocalizedDescription("LC_WebDialogActivator_P_Name") 
		,DefaultValue("")
		,NotifyParentProperty(true)
		]
		public String Name
		{
			get
			{
				return GetValue(NameId, defaultName);
			}
			set
			{
				SetValue(NameId, value);
			}
		}

		/// <summary>
		/// Gets or sets the caption of the WebDialog.
		/// </summary>
		[LocalizedCategory("Appearance")
		,LocalizedDescription("LC_WebDialogActivator_P_Caption") 
		,DefaultValue("")
		,NotifyParentProperty(true)
		]
		public String Caption
		{
			get
			{
				return GetValue(CaptionId, defaultCaption);
			}
			set
			{
				SetValue(CaptionId, value);
			}
		}

		/// <summary>
		/// Gets or sets the width of the WebDialog.
		/// </summary>
		[LocalizedCategory("Appearance")
		,LocalizedDescription("LC_WebDialogActivator_P_FormWidth") 
		,NotifyParentProperty(true)
		]
		public int FormWidth
		{
			get
			{
				// An unset width or height falls back to 0.
				return GetValue(FormWidthId, defaultFormWidth);
			}
			set
			{
				SetValue(FormWidthId, value);
			}
		}

		
		/// <summary>
		/// Gets or sets the height of the WebDialog.
		/// </summary>
		[LocalizedCategory("Appearance")
		,LocalizedDescription("LC_WebDialogActivator_P_FormHeight") 
		,NotifyParentProperty(true)
		]
		public int FormHeight
		{
			get
			{
				return GetValue(FormHeightId, defaultFormHeight);
			}
			set
			{
				SetValue(FormHeightId, value);
			}
		}

		/// <summary>
		/// Gets or sets the modality of the WebDialog.
		/// </summary>
		[
		LocalizedCategory("Behavior"),
		LocalizedDescription("The mode of the Dialog")
		,NotifyParentProperty(true)]
		public DialogModality Modality 
		{
			get
			{
				// The default is boxed because GetValue takes an object here; the result is cast
				// back to the enum.
				return (DialogModality)GetValue(ModalityId, (object)defaultModality);
			}
			
			set
			{
				SetValue(ModalityId, value);
			}
		}

		#endregion //Public Properties
		#region Public Methods

		/// <summary>
		/// Returns the Type object for the WebDialog control.
		/// </summary>
		public override System.Type GetControlType() { return typeof( WebDialogActivator ); }

		#endregion //Public Methods
	}
}
