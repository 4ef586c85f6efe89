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
	/// Server control that manages the dialogs of a page.
	/// </summary>
	[ParseChildren(true),
	ToolboxData("<{0}:WebDialogManager runat=server></{0}:WebDialogManager>"),
	ToolboxItem(false), DefaultProperty(""), DefaultEvent("")]
	internal class WebDialogManager : SmartWebControl
	{
		#region Base Class Overrides

		/// <summary>
		/// Creates a sub-object that is part of this object's view state.
		/// </summary>
		/// <param name="id">The property name for the sub-object.</param>
		/// <returns>The newly created sub-object.</returns>
		protected override IStateManager CreateSubObject(string id)
		{
			// Returns the lazily created ClientEvents property so view-state restore fills the
			// same instance.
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
		/// As with the activator, only Modality has a non-null, non-zero fallback.
		/// </summary>
		private DialogModality defaultModality = DialogModality.SingleInstanceModal;
		
		#endregion //Private Members

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the WebDialogs class.
		/// </summary>
		public WebDialogManager()
		{

		}

		#endregion //Constructor

		#region Base Class Overrides

		/// <summary>
		/// Called to create the renderer for the current smart web control.
		/// </summary>
		/// <returns>The newly created renderer.</returns>
		protected override SmartRenderer CreateRenderer()
		{
			return new WebDialogManagerRenderer(this);
		}

		/// <summary>
		/// Handle the pre-render event of the WebDialog.
		/// </summary>
		/// <param name="e">Arguments for the event.</param>
		protected override void OnPreRender(EventArgs e)
		{			
			base.OnPreRender(e);
			EnsureRenderer();
			renderer.PreRender();
		}

		/// <summary>
		/// Called when the server control renders its content to the client.
		/// </summary>
		/// <param name="writer">The HtmlWriter being used to render content to the client.</param>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			EnsureRenderer();
			// The post-data field is written before the contents and the creation script. This
			// order differs from WebDialogActivator.
			renderer.RenderPostDataField(writer);
			renderer.RenderContents(writer);
			renderer.RenderControlCreate(writer, "WebDialogManager");
		}

		#endregion //Base Class Overrides

		#region Public Properties

		/// <summary>
		/// Get or Sets the ClientEvents.
		/// </summary>
		[
		TypeConverter(typeof(ExpandableObjectConverter)),
		PersistenceMode(PersistenceMode.InnerProperty),
		NotifyParentProperty( true )
		, LocalizedDescription("LC_WebDialogManager_P_ClientEvents")
		]
		public WebDialogManagerClientEvents ClientEvents
		{
			get
			{
				// The events object is created on first access and stored, carrying the control's
				// current view-state tracking flag.
				WebDialogManagerClientEvents e = base.GetSubObject( "ClientEvents" ) as WebDialogManagerClientEvents;
				if ( e == null )
				{
					e = new WebDialogManagerClientEvents( this , this.IsTrackingViewState);
					base.SetSubObject( "ClientEvents", e );
				}
				return e;
			}
		}

		/// <summary>
		/// Gets or sets the ContentUrl.
		/// </summary>
		[
		LocalizedCategory("Behavior") 
		,LocalizedDescription("LC_WebDialogManager_P_ContentUrl")
		,NotifyParentProperty(true)]
		public String ContentUrl
		{
			get
			{
				// When unset, this returns null, which the renderer sends as an empty string.
				return GetValue(ContentUrlId, defaultContentUrl);
			}
			set
			{
				SetValue(ContentUrlId, value);
			}
		}

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		[
		LocalizedCategory("Appearance"),
		LocalizedDescription("LC_WebDialogManager_P_Name") 
		,DefaultValue("")
		,NotifyParentProperty(true)]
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
		/// Gets or sets the Caption.
		/// </summary>
		[
		LocalizedCategory("Appearance"),
		LocalizedDescription("LC_WebDialogManager_P_Caption") ,
		DefaultValue("")
		,NotifyParentProperty(true)]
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
		/// Gets or sets the FormWidth.
		/// </summary>
		[
		LocalizedCategory("Appearance"),
		LocalizedDescription("LC_WebDialogManager_P_FormWidth")
		,NotifyParentProperty(true)]
		public int FormWidth
		{
			get
			{
				// Width and height fall back to 0 when they have not been set.
				return GetValue(FormWidthId, defaultFormWidth);
			}
			set
			{
				SetValue(FormWidthId, value);
			}
		}

		
		/// <summary>
		/// Gets or sets the FormHeight.
		/// </summary>
		[
		LocalizedCategory("Appearance"),
		LocalizedDescription("LC_WebDialogManager_P_FormHeight")
		,NotifyParentProperty(true)]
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
		/// Gets or sets the Mode of the Dialog.
		/// </summary>
		[
		LocalizedCategory("Behavior"),
		LocalizedDescription("The mode of the Dialog")
		,NotifyParentProperty(true)]
		public DialogModality Modality 
		{
			get
			{
				// The boxed default is cast back to DialogModality.
				return (DialogModality)GetValue(ModalityId, (object)defaultModality);
			}
			
			set
			{
				SetValue(ModalityId, value);
			}
		}

		#endregion //Public Properties

		#region Public methods


		/// <summary>
		/// Returns the Type object for the WebDialog control.
		/// </summary>
		public override System.Type GetControlType() { return typeof( WebDialogManager ); }

		#endregion //Public methods
	}
}
