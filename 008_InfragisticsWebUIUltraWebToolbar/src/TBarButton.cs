#region Using directives

using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;
using Infragistics.WebUI;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.UltraControlResources;
using Infragistics.WebUI.Design;
using Style = Infragistics.WebUI.Shared.Style;

#endregion

namespace Infragistics.WebUI.UltraWebToolbar
{
	/// <summary>
	/// <p class="body">
	/// The UltraWebToolbar uses TBarButton objects to support the buttons that comprise a tool bar.
	/// </p>
	/// <p class="body">In addition to inheriting the basic properties of the Item object such as Text, Tag, Visible and Enabled, the TBarButton class also contains
	/// properties like Image, HoverImage, SelectedImage which are details specifically needed to define a button.</p>
	/// <p class="body">As with most of the other control's subobjects, the TBarButton object is tied to the control through its <b>ViewState</b> so that the settings are maintained on each round trip.</p>
	/// <p class="body">The code for the control shows how to work with buttons
	/// both at runtime dynamically and at designtime through the use of the Designer dialog. In particular, the control's AddItemsOnLoad
	/// event is where the initial set of menus and buttons might be defined. </p>
	/// </summary>
	/// <remarks>
	/// <p class="note"><B>Note: </B> You must set the Button's <B>AutoPostBack</B> to <B>true</B> in order for a Button to have its Events fire. </p>
	/// </remarks>
	/// <seealso cref="Item"/>
    public class TBarButton : TBFocusable, IStateManager, ITBarButton
    {
		#region Private Vars
        internal Style style = null;
        internal Style hoverStyle = null;
        internal Style selectedStyle = null;
        protected EventFactory eventFactory;
        /// <summary>
        /// These flags are plain fields, not view state, so they only reflect setter and reset
        /// calls made on this instance. A setter sets its flag even when the value assigned is null
        /// or empty.
        /// </summary>
        private bool defaultImageSpecified = false;
        private bool selectedImageSpecified = false;
        private bool hoverImageSpecified = false;
        private bool disabledImageSpecified = false;
		#endregion

        #region IFV Support

        /// <summary>
        /// When a provider is assigned, it supplies all four image URLs in place of the button's
        /// own image properties.
        /// </summary>
        private IButtonImagePropertyProvider mBippImpl = null;
        [Browsable(false)
        , EditorBrowsable(EditorBrowsableState.Never)
        , DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IButtonImagePropertyProvider bippImpl
        {
            get { return this.mBippImpl; }
            set 
            {
                this.mBippImpl = value;

                // The provider receives a snapshot of the four "specified" flags at the moment it
                // is assigned. Image setters or resets called afterwards do not reach it.
                if (this.mBippImpl != null && this.mBippImpl.RequiresChangeIndicators)
                    this.mBippImpl.SpecifiedFlags = new SpecifiedFlagProvider(
                        this.defaultImageSpecified, 
                        this.selectedImageSpecified,
                        this.hoverImageSpecified,
                        this.disabledImageSpecified);
            }
        }

        #endregion

		#region Constructor
		/// <summary>
		/// Creates a new TBarButton instance
		/// </summary>
		public TBarButton() {
            this.Initialize();
        }

        /// <summary>
        /// Creates a new TBarButton instance (designtime only).
        /// </summary>
        /// <param name="text">Text for the button</param>
        public TBarButton(string text)
        {
            // Tracking starts before Text is assigned, so the caption is recorded as changed state
            // and is saved with the view state.
            this.TrackViewState();
            this.Text = text;
            this.Initialize();
        }

        private void Initialize()
        {
            // The three style getters are read only for their side effect. Each getter creates its
            // style, and when tracking has already started (as in the text constructor) the new
            // style also tracks.
            this.eventFactory = EventFactory.CreateFactory(typeof(ButtonEvent));
        	Style tempStyle;
            tempStyle = this.DefaultStyle;
        	tempStyle = this.HoverStyle;
        	tempStyle = this.SelectedStyle;
        }

		#endregion Constructor
		/// <summary>
		/// This is the same as setting Selected, including the group exclusivity and the change
		/// flags.
		/// </summary>
		public void Pressed(bool state) {
			this.Selected = state;
		}

		#region Properties

        
		#region AutoPostBack

        /// <summary>
		/// Indicates whether postback should occur when the button is clicked. 
		/// </summary>
		[
		DefaultValue(true),
		LocalizedCategory("LC_Behavior"),
		LocalizedDescription("LD_UltraWebToolbar_P_Button_AutoPostback"),
		NotifyParentProperty(true)		
		]
		public bool AutoPostBack
		{
			get 
            {
				object b = this.ViewState["AutoPost"];
				// When no value is stored, postback defaults to true, which matches the
				// DefaultValue attribute.
				return (b == null) ? true : (bool)b;
			}
			set 
            {
				this.ViewState["AutoPost"] = value;
			}
		}
		#endregion AutoPostBack
        #region Enabled
        /// <summary>
        /// Indicates whether the object and it's child objects should be enabled or disabled. This
        /// value is inherited from the parent container unless otherwise specified.
        /// </summary>
        [
        DefaultValue(true),
        LocalizedCategory("LC_Behavior"),
        LocalizedDescription("LD_UltraWebToolbar_P_Enabled"),
        NotifyParentProperty(true)
        ]
        public bool Enabled
        {
            get
            {
                object b = this.ViewState["Enabled"];
                return (b == null) ? true : (bool)b;
            }
            set
            {
                UltraWebToolbar ToolBar = this.ToolBar;
                // Enabling a button while its toolbar is disabled throws at runtime once the
                // toolbar is initialized. Design mode and toolbars that are not yet initialized
                // skip the check. Disabling is always allowed.
                if (null != ToolBar && !ToolBar.HasNotInitialized)
                {
                    if (null == ToolBar.Site || !ToolBar.Site.DesignMode)
                        if (value == true && ToolBar.Enabled == false)
                            throw new InvalidOperationException(SR.GetString("LE_V2_EnableItemOnDisabledToolBar"));
                }
                
                this.ViewState["Enabled"] = value;
            }
        }

		/// <summary>
		/// SaveEnabled and LoadEnabled work as a pair. The current value is kept under "oldEnabled"
		/// and the button is then disabled through the setter, which never throws for false.
		/// </summary>
		internal void SaveEnabled()
		{
			this.ViewState["oldEnabled"] = this.Enabled;
			this.Enabled = false;
		}

		/// <summary>
		/// The value is restored by writing view state directly, so the toolbar-disabled check in
		/// the Enabled setter is bypassed. Clearing "oldEnabled" makes a second call do nothing
		/// until SaveEnabled runs again.
		/// </summary>
		internal void LoadEnabled()
		{
			object oEnabled = this.ViewState["oldEnabled"];
			if (oEnabled != null)
			{
				this.ViewState["Enabled"] = (bool)oEnabled;
				this.ViewState["oldEnabled"] = null;
			}
		}

		#endregion Enabled
        #region Selected
        
		/// <summary>
        /// Indicates whether this button is currently selected (only applies to buttons whose button state is PushButton or StateButton)
        /// </summary>
        [
        DefaultValue(false),
        LocalizedCategory("LC_Behavior"),
        LocalizedDescription("LD_UltraWebToolbar_P_Selected"),
        NotifyParentProperty(true)		
        ]
        public bool Selected
        {
            get
            {
				// The selection is stored under the key "C". A missing or non-boolean entry reads
				// as not selected.
				object o = this.ViewState["C"];
				if (o is bool)
				{
					bool b = (bool)o;
					return b;
				}
				return false;
            }
            set
            {
				bool sameValue;
				// The comparison with the old value must happen before the write below. Otherwise
				// a change could never be detected.
				if (value == this.Selected) sameValue = true;
				else sameValue = false;
				this.ViewState["C"] = value;
				// Inside a button group, selection is exclusive. Selecting one button removes the
				// stored value from every sibling, which then reads as false.
				if (this.Parent is TBButtonGroup)
				{
					TBButtonGroup tb = (TBButtonGroup)Parent;
					UltraWebToolbar tth = this.ToolBar;
					if ((sameValue == false) && (tb != null) && (tth != null))
					{
						if (value == true)
						{
							foreach (TBarButton tbtn in tb.Buttons)
							{
								if (tbtn != this)
								{
									// The view-state entry is removed directly instead of calling
									// the sibling's setter. As a result, siblings get no
									// post-change flags of their own.
									tbtn.ViewState.Remove("C");
								}
							}
						}
						// Change flags are raised only when the toolbar asks for post-change
						// validation. For a group, the group, the toolbar and this button are all
						// marked. The button is marked On when it becomes selected and Off when it
						// is cleared.
						if (tth.postChangeValidate == PostChange.On)
						{
							tb.postChangeState = PostChange.On;
							tth.postChangeState = PostChange.On;
							this.postChangeState = (value == true) ? PostChange.On : PostChange.Off;
						}
					}
				}
				else
				{
					// Outside a group, only the toolbar and this button are marked, and only on a
					// real change with a toolbar present.
					if (sameValue == false)
					if (this.ToolBar != null)
					{
						if (this.ToolBar.postChangeValidate == PostChange.On)
						{
							this.ToolBar.postChangeState = PostChange.On;
							this.postChangeState = (value == true) ? PostChange.On : PostChange.Off;
						}
					}
				}
            }
        }
        #endregion Selected
        #region Text

        /// <summary>
		/// Specifies the text that will be rendered inside the button.
		/// </summary>
		[
		DefaultValue(""),
		LocalizedCategory("LC_Appearance"),
		LocalizedDescription("LD_UltraWebToolbar_P_Text"),
		Localizable(true),
		NotifyParentProperty(true)
		]
		public string Text
		{
			get 
            {
				object b = this.ViewState["Text"];
				// An unset caption reads as an empty string, not null.
				return (b == null) ? string.Empty : (string)b;
			}
			set 
            {
				this.ViewState["Text"] = value;
			}
		}
        #endregion Text
        #region Image

        [
		Editor(typeof(Infragistics.WebUI.Design.FilePathUIEditor), typeof(UITypeEditor)),
		FileEditorTypeAttribute(FileTypes.IMG), 
		LocalizedCategory("LC_Images"),
		LocalizedDescription("LD_UltraWebToolbar_P_Image"),
		NotifyParentProperty(true),
		UrlProperty()		
		]
		public string Image
		{
			get 
			{

				object b = this.ViewState["Image"];
				return b != null? (string)b : null;
			}
			set 
            {
                // Any assignment counts as specified, including null. Only ResetImage clears the
                // flag.
                this.defaultImageSpecified = true;
				this.ViewState["Image"] = value;
			}
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetImage()
        {
            // This clears both the flag and the stored URL, so the button returns to having no
            // default image.
            this.defaultImageSpecified = false;
            this.ViewState["Image"] = null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetDisabledImage()
        {
            this.disabledImageSpecified = false;

            this.ViewState["DisabledImage"] = null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetSelectedImage()
        {
            this.selectedImageSpecified = false;

            this.ViewState["SelectedImage"] = null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetHoverImage()
        {
            this.hoverImageSpecified = false;

            this.ViewState["HoverImage"] = null;
        }

        #endregion Image
        #region TargetFrame

        /// <summary>
		/// Identifies the frame where the button click action will write to. This can be either the window name of the frame
		/// or one of the special values _blank, _self, _parent, _top.
		/// You typically specify a value for both the TargetFrame and TargetUrl properties in order for a client-side 
		/// hyperlink to be generated (i.e. the client click event just opens the targetUrl in the targetFrame)
		/// </summary>
		/// <seealso cref="TargetURL"/>
		[
		LocalizedCategory("LC_Behavior"),
		LocalizedDescription("LD_UltraWebToolbar_P_TargetFrame")
		]
		public string TargetFrame
		{
			get 
            {
				object b = this.ViewState["TargetFrame"];
				return b != null? (string)b : null;
			}
			set 
            {
				this.ViewState["TargetFrame"] = value;
			}
		}
        #endregion TargetFrame
        #region TargetURL

        /// <summary>
		/// Identifies the page/url that will be navigated to on button click. 
		/// </summary>
		/// <seealso cref="TargetFrame"/>
		[
		LocalizedCategory("LC_Behavior"),
		LocalizedDescription("LD_UltraWebToolbar_P_TargetURL")
		]
		public string TargetURL
		{
			get 
			{
				object b = this.ViewState["TargetURL"];
				return b != null? (string)b : null;
			}
			set 
			{
				this.ViewState["TargetURL"] = value;
			}
		}
		#endregion TargetURL
        #region DisabledImage
        /// <summary>
        /// Specifies an image to use when the item is disabled
        /// </summary>
        [
        Editor(typeof(Infragistics.WebUI.Design.FilePathUIEditor), typeof(UITypeEditor)),
        FileEditorTypeAttribute(FileTypes.IMG),
        LocalizedCategory("LC_Images"),
        LocalizedDescription("LD_UltraWebToolbar_P_DisabledImage"),
        NotifyParentProperty(true),
		UrlProperty()
        ]
        public string DisabledImage
        {
            get
            {

                object b = this.ViewState["DisabledImage"];
                return b != null ? (string)b : null;
            }
            set
            {
                this.disabledImageSpecified = true;
                this.ViewState["DisabledImage"] = value;
            }
        }
        #endregion DisabledImage
        #region HoverImage
        /// <summary>
        /// Specifies an image to use when the button is moused over. Typically, the Image is used as the <B>HoverImage</B> is used.
        /// </summary>
        [
        Editor(typeof(Infragistics.WebUI.Design.FilePathUIEditor), typeof(UITypeEditor)),
        FileEditorTypeAttribute(FileTypes.IMG),
        LocalizedCategory("LC_Images"),
        LocalizedDescription("LD_UltraWebToolbar_P_HoverImage"),
        NotifyParentProperty(true),
		UrlProperty()
		]
        public string HoverImage
        {
            get
            {

                object b = this.ViewState["HoverImage"];
                return b != null ? (string)b : null;
            }
            set
            {
                this.hoverImageSpecified = true;
                this.ViewState["HoverImage"] = value;
            }
        }
        #endregion HoverImage
        #region SelectedImage
        /// <summary>
        /// Specifies an image to use when this item is selected
        /// </summary>
        [
        Editor(typeof(Infragistics.WebUI.Design.FilePathUIEditor), typeof(UITypeEditor)),
        FileEditorTypeAttribute(FileTypes.IMG),
        LocalizedCategory("LC_Images"),
        LocalizedDescription("LD_UltraWebToolbar_P_SelectedImage"),
        NotifyParentProperty(true),
		UrlProperty()
		]
        public string SelectedImage
        {
            get
            {

                object b = this.ViewState["SelectedImage"];
                return b != null ? (string)b : null;
            }
            set
            {
                this.selectedImageSpecified = true;
                this.ViewState["SelectedImage"] = value;
            }
        }
        #endregion SelectedImage
        #region ToolTip

        /// <summary>
		/// Specifies the value of the title attribute for the button which the browser will use to show a tooltip.
		/// </summary>
		[
		LocalizedCategory("LC_Behavior"),
		LocalizedDescription("LD_UltraWebToolbar_P_ToolTip"),
		Localizable(true),
		NotifyParentProperty(true)
		]
		public string ToolTip
		{
			get 
            {
				object b = this.ViewState["ToolTip"];
				return b != null? (string)b : null;
			}
			set 
            {
				this.ViewState["ToolTip"] = value;
			}
		}
        #endregion ToolTip
        #region ImageAlign

        /// <summary>
		/// Specifies where the text should be placed in relation to the Image.
		/// </summary>
		[
		DefaultValue(ImageAlign.AbsMiddle),
		LocalizedCategory("LC_Appearance"),
		LocalizedDescription("LD_UltraWebToolbar_P_ImageAlign"),
		NotifyParentProperty(true)
		]
		public ImageAlign ImageAlign
		{
			get 
            {
				object b = this.ViewState["ImageAlign"];
				// When no value is stored, the alignment defaults to AbsMiddle.
				return b != null? (ImageAlign)b : ImageAlign.AbsMiddle;
			}
			set 
            {
				this.ViewState["ImageAlign"] = value;
			}
		}
        #endregion ImageAlign
        #region ToggleButton
        /// <summary>
        /// Indicates if the button acts like a toggle button instead of a button. This means the button is always in
		/// a selected, down position.
        /// </summary>
        [
        DefaultValue(false),
        LocalizedCategory("LC_Behavior"),
        LocalizedDescription("LD_UltraWebToolbar_P_ToggleButton")
        ]
        public bool ToggleButton {
            get {
                object b = this.ViewState["ToggleButton"];
				return b != null ? (bool)b : false;
            }
            set {
                this.ViewState["ToggleButton"] = value;
            }
        }
        #endregion ToggleButton
        #region TargetUrlTriggerMode
        /// <summary>
        /// Indicates if the specified TargetUrl for this button should be triggered when the button is toggled on or toggled off
        /// </summary>
        [
        DefaultValue(TargetUrlTriggerMode.OnToggleSelectOff),
        LocalizedCategory("LC_Behavior"),
        LocalizedDescription("LD_UltraWebToolbar_P_TargetUrlTriggerMode")
        ]
        public TargetUrlTriggerMode TargetUrlTriggerMode
        {
            get
            {
                object b = this.ViewState["TargetTrigger"];
				// When no value is stored, the trigger mode defaults to OnToggleSelectOff.
				return b != null ? (TargetUrlTriggerMode)b : TargetUrlTriggerMode.OnToggleSelectOff;
            }
            set
            {
                this.ViewState["TargetTrigger"] = value;
            }
        }
        #endregion TargetUrlTriggerMode


        #region ITBarButton Interface Implementation
        TBarButton ITBarButton.Button { get { return this; } }
        #endregion
        #endregion Properties

        #region Properties accessed by implementation of ITBarButton interface.
        // These return the set of characteristics of the object
        protected internal override bool HasDefaultImage
        {
            // A null or empty image URL both count as having no image.
            get { return Image != null && Image.Length > 0; }
        }

        protected internal override bool HasHoverImage
        {
            get { return HoverImage != null && HoverImage.Length > 0; }
        }

        protected internal override bool HasSelectedImage
        {
            get { return SelectedImage != null && SelectedImage.Length > 0; }
        }

        protected internal bool HasDisabledImage
        {
            get { return DisabledImage != null && DisabledImage.Length > 0; }
        }

        protected internal override string GetDefaultImage()
        {
            // A provider, when present, takes precedence over the stored Image property even if
            // Image is set.
            if (this.bippImpl != null)
                return this.bippImpl.GetDefaultImage();

            return Image;
        }

        protected internal override string GetSelectedImage()
        {
            if (this.bippImpl != null)
                return this.bippImpl.GetSelectedImage();

            return SelectedImage;
        }

        protected internal override string GetHoverImage()
        {
            if (this.bippImpl != null)
                return this.bippImpl.GetHoverImage();

            return HoverImage;
        }

        protected internal virtual string GetDisabledImage()
        {
            if (this.bippImpl != null)
                return this.bippImpl.GetDisabledImage();

            return DisabledImage;
        }

        /// <summary>
        /// Indicates how the application interacts with the item's style properties at runtime when specifying them on the 
        /// client via JavaScript. Updating style properties on toolbars and items 
        /// at runtime is limited to Internet Explorer 4.0 DHTML and later 
        /// versions. Refer to the topic on setting styles - also referred to as selectors or rules - via the DOM for more information on 
        /// how style properties (referred to as attributes on the script object) are exposed via the object on the client.
        /// </summary>
        [Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
        [LocalizedDescription("LD_UltraWebToolbar_P_DefaultStyle")]
        [LocalizedCategory("LC_Appearance")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Style DefaultStyle
        {
            // This getter never returns null. It creates an empty style on first access.
            get
            {
                // The client-side object
                // will generate a new def style if one doesn't exist. For this 
                // reason, we should assure that the style property always returns 
                // a valid/instantiated style.
                if (this.style == null)
                {
                    this.style = new Style();
                    // A style created after tracking has started must track as well. Otherwise
                    // changes made to it before saving would be lost.
                    if (((IStateManager)this).IsTrackingViewState)
                    {
                        ((IStateManager)this.style).TrackViewState();
                    }
                }
                return this.style;
            }
            set
            {
                this.style = value;
            }
        }

        /// <summary>
        /// Indicates how the application interacts with the item's style properties at runtime when specifying them on the 
        /// client via JavaScript. Updating style properties on toolbars and items 
        /// at runtime is limited to Internet Explorer 4.0 DHTML and later 
        /// versions. Refer to the topic on setting styles - also referred to as selectors or rules - via the DOM for more information on 
        /// how style properties (referred to as attributes on the script object) are exposed via the object on the client.
        /// </summary>
        [Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
        [LocalizedDescription("LD_UltraWebToolbar_P_HoverStyle")]
        [LocalizedCategory("LC_Appearance")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Style HoverStyle
        {
            get
            {
                // The client-side object
                // will generate a new hover style if one doesn't exist. For this 
                // reason, we should assure that the style property always returns 
                // a valid/instantiated style.
                if (this.hoverStyle == null)
                {
                    this.hoverStyle = new Style();
                    if (((IStateManager)this).IsTrackingViewState)
                    {
                        ((IStateManager)this.hoverStyle).TrackViewState();
                    }
                }
                return this.hoverStyle;
            }
            set
            {
                this.hoverStyle = value;
            }
        }

        /// <summary>
        /// Indicates how the application interacts with the item's style properties at runtime when specifying them on the 
        /// client via JavaScript. Updating style properties on toolbars and items 
        /// at runtime is limited to Internet Explorer 4.0 DHTML and later 
        /// versions. Refer to the topic on setting styles - also referred to as selectors or rules - via the DOM for more information on 
        /// how style properties (referred to as attributes on the script object) are exposed via the object on the client.
        /// </summary>
        [Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(UITypeEditor))]
        [LocalizedDescription("LD_UltraWebToolbar_P_SelectedStyle")]
        [LocalizedCategory("LC_Appearance")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Style SelectedStyle
        {
            get
            {
                // The client-side object
                // will generate a new selected style if one doesn't exist. For this 
                // reason, we should assure that the style property always returns 
                // a valid/instantiated style.
                if (this.selectedStyle == null)
                {
                    this.selectedStyle = new Style();
                    if (((IStateManager)this).IsTrackingViewState)
                    {
                        ((IStateManager)this.selectedStyle).TrackViewState();
                    }
                }
                return this.selectedStyle;
            }
            set
            {
                this.selectedStyle = value;
            }
        }

        protected internal override bool HasSelectedStyle
        {
            // A style counts as present when it has any value set or a non-empty CssClass. A style
            // that exists but is empty does not count.
            get { return this.selectedStyle != null && (!this.selectedStyle.IsEmpty() || (this.selectedStyle.CssClass != null && this.selectedStyle.CssClass.Length > 0)); }
        }

        protected internal override bool HasDefaultStyle
        {
            get
            {
                return this.style != null && (!this.style.IsEmpty() || (this.style.CssClass != null && this.style.CssClass.Length > 0));
            }
        }

        protected internal override bool HasHoverStyle
        {
            get { return this.hoverStyle != null && (!this.hoverStyle.IsEmpty() || (this.hoverStyle.CssClass != null && this.hoverStyle.CssClass.Length > 0)); }
        }

        /// <summary>
        /// Returns the class name to use for the given CSS class name
        /// </summary>
        /// <param name="initialClassName">Initial CSS class name</param>
        /// <returns>Resulting classname</returns>
        private string MergeWithDefaultClsName(string initialClassName)
        {
            // Returns its argument unchanged.
            return initialClassName;
            
        }

        protected internal override string GetDefStyleClsName() {
            if (this.HasDefaultStyle)
            {
                // An explicit CssClass on the button's style is used as the class name as is, and
                // no generated name is produced.
                if (this.DefaultStyle.CssClass != null && this.DefaultStyle.CssClass.Length > 0)
                    return this.MergeWithDefaultClsName( this.DefaultStyle.CssClass );
                // A button inside a group assumes the group's parent is the UltraWebToolbar. The
                // generated name joins the toolbar ClientID, the group's index among the toolbar
                // items, the button's index in the group and "def". For example, ClientID "T",
                // group index 2 and button index 0 give "T20def".
                if ( this.Parent is TBButtonGroup ) {
                    TBButtonGroup bg = (TBButtonGroup) this.Parent;
                    UltraWebToolbar uwc = (UltraWebToolbar) bg.Parent;
					
                    return bg.MergeWithDefaultClsName( this.MergeWithDefaultClsName( uwc.ClientID + uwc.Items.Index(bg) + bg.Buttons.Index(this) + "def" ) );
                }
                // Outside a group, the parent must be the UltraWebToolbar or the cast throws. For
                // example, ClientID "T" and item index 3 give "T3def".
                UltraWebToolbar uwc2 = (UltraWebToolbar) this.Parent;
                
                return this.MergeWithDefaultClsName( uwc2.ClientID + uwc2.Items.Index(this) + "def" );
            } else {
				// AJAX Optimization
				// Return the class name instead of the actual classname properties
				// changed.. just pos the class name up.
				if ( this.Parent is TBButtonGroup ) {
					// Without its own default style, the button uses its container's class name,
					// so no per-button rule is needed.
					return this.MergeWithDefaultClsName( ((TBButtonGroup) this.Parent).GetDefStyleClsName() );
				}
				return this.MergeWithDefaultClsName( ((UltraWebToolbar) this.Parent).GetDefStyleClsName() );
            }
        }

        protected internal override string GetHovStyleClsName() {
            if ( this.HasHoverStyle ) {
                 if ( this.HoverStyle.CssClass != null && this.HoverStyle.CssClass.Length > 0 )
                    return this.MergeWithDefaultClsName( this.HoverStyle.CssClass );
                if ( this.Parent is TBButtonGroup ) {
                    TBButtonGroup bg = (TBButtonGroup) this.Parent;
                    UltraWebToolbar uwc = (UltraWebToolbar) bg.Parent;
                    // This follows the same naming rule as the default class, with the suffix
                    // "hov".
                    return bg.MergeWithDefaultClsName( this.MergeWithDefaultClsName( uwc.ClientID + uwc.Items.Index(bg) + bg.Buttons.Index(this) + "hov" ) );
                }
                UltraWebToolbar uwc2 = (UltraWebToolbar) this.Parent;
                return this.MergeWithDefaultClsName( uwc2.ClientID + uwc2.Items.Index(this) + "hov" );
            } else {
				// AJAX Optimization
				// Return the class name instead of the actual classname properties
				// changed.. just pos the class name up.
                if ( this.Parent is TBButtonGroup ) 
				{
					return this.MergeWithDefaultClsName( ((TBButtonGroup) this.Parent).GetHovStyleClsName() );
				}
                return this.MergeWithDefaultClsName( ((UltraWebToolbar) this.Parent).GetHovStyleClsName() );
            }
        }

        protected internal override string GetSelStyleClsName() {
            if ( this.HasSelectedStyle ) {
                if ( this.SelectedStyle.CssClass != null && this.SelectedStyle.CssClass.Length > 0 )
                    return this.MergeWithDefaultClsName( this.SelectedStyle.CssClass );
                if ( this.Parent is TBButtonGroup ) {
                    TBButtonGroup bg = (TBButtonGroup) this.Parent;
                    UltraWebToolbar uwc = (UltraWebToolbar) bg.Parent;
                    // This follows the same naming rule as the default class, with the suffix
                    // "sel".
                    return bg.MergeWithDefaultClsName( this.MergeWithDefaultClsName( uwc.ClientID + uwc.Items.Index(bg) + bg.Buttons.Index(this) + "sel" ) );
                }
                UltraWebToolbar uwc2 = (UltraWebToolbar) this.Parent;
                return this.MergeWithDefaultClsName( uwc2.ClientID + uwc2.Items.Index(this) + "sel" );
            }

			// AJAX Optimization
			// Return the class name instead of the actual classname properties
			// changed.. just pos the class name up.
			if ( this.Parent is TBButtonGroup ) 
			{
				// Without its own selected style, the button falls back to the group's or
				// toolbar's selected class name.
				return this.MergeWithDefaultClsName( ((TBButtonGroup) this.Parent).GetSelStyleClsName() );
			}
			return this.MergeWithDefaultClsName( ((UltraWebToolbar) this.Parent).GetSelStyleClsName() );
        }

        protected internal override string  WriteDefaultStyle(ToolBarRendererBase renderer, string newline) {
            // The image directory is resolved before the check, so a toolbar must be present even
            // when nothing is written.
            string staticUrl = Util.ClientScript.ResolveImageDirectory(this.ToolBar.rp.ImageDirectory, this.ToolBar);
            if ( this.HasDefaultStyle ) {
                // A rule is written only for a style that has content but no CssClass. When a
                // CssClass is given, that class is referenced directly and nothing is emitted
                // here.
                if ( this.DefaultStyle.CssClass == null || this.DefaultStyle.CssClass.Length <= 0 ) {
                    // The renderer's button flag is raised only around writing the default style
                    // and is reset right after.
                    renderer.IsRenderingButton = true;
                    string str = renderer.writeStyles( this.DefaultStyleMerged, newline, staticUrl);
                    renderer.IsRenderingButton = false;
                    return str;
                }
            }
            return "";
        }

        protected internal override string WriteSelectedStyle(ToolBarRendererBase renderer, string newline) {
            string staticUrl = Util.ClientScript.ResolveImageDirectory(this.ToolBar.rp.ImageDirectory, this.ToolBar);
            if ( this.HasSelectedStyle ) {
                if ( this.SelectedStyle.CssClass == null || this.SelectedStyle.CssClass.Length <= 0 )
                    return renderer.writeStyles( this.SelectedStyleMerged, newline, staticUrl);
            }
            return "";
        }

        protected internal override string WriteHoverStyle(ToolBarRendererBase renderer, string newline) {
            string staticUrl = Util.ClientScript.ResolveImageDirectory(this.ToolBar.rp.ImageDirectory, this.ToolBar);
            if ( this.HasHoverStyle ) {
                if ( this.HoverStyle.CssClass == null || this.HoverStyle.CssClass.Length <= 0 )
                    return renderer.writeStyles( this.HoverStyleMerged, newline, staticUrl);
            }
            return "";
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Style DefaultStyleMerged {
            get {
                // A fresh Style is built each time, so callers can change the result without
                // touching the button's styles.
                Style st = new Style();
                if ( this.HasDefaultStyle ) {
                    st.CopyFrom( this.DefaultStyle );
                    // TextAlign is assigned explicitly in addition to CopyFrom.
                    st.TextAlign = this.DefaultStyle.TextAlign;           
 
                }
                // The toolbar's default style is always merged in, so a button without a style of
                // its own still gets the toolbar's values.
                st.MergeWith( this.ToolBar.DefaultStyle );
                return st;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Style HoverStyleMerged {
            get {
                Style st = new Style();
                if ( this.HasHoverStyle ) {
                    st.CopyFrom( this.HoverStyle );
                    st.TextAlign = this.HoverStyle.TextAlign;
 
                    // The hover result also merges in the button's own default style before the
                    // toolbar's hover style.
                    if ( this.HasDefaultStyle )
                        st.MergeWith( this.DefaultStyle, true );
                }
                st.MergeWith( this.ToolBar.HoverStyleMerged );
                return st;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Style SelectedStyleMerged {
            get {
                Style st = new Style();
                if ( this.HasSelectedStyle ) {
                    st.CopyFrom( this.SelectedStyle );
                    st.TextAlign = this.SelectedStyle.TextAlign;

                    if ( this.HasDefaultStyle )
                        st.MergeWith( this.DefaultStyle, true );
                }
                // The selected result merges in the button's default style and then the toolbar's
                // merged selected style.
                st.MergeWith( this.ToolBar.SelectedStyleMerged, true );
                return st;
            }
        }
        #endregion Properties accessed by implementation of ITBarButton interface.
        #region Visible
        /// <summary>
        /// Determines if the button will be visible (overrides base class' implementation)
        /// </summary>
        [LocalizedDescription("LD_UltraWebToolbar_Button_P_Visible")]
        [LocalizedCategory("LC_Appearance")]
        [DefaultValue(true)]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [PersistenceMode(PersistenceMode.Attribute)]
        public new bool Visible {
            get {
                object b = this.ViewState["Viz"];
            	// Visibility is stored inverted. A missing entry means visible, and false is
            	// stored only when the button is hidden, so a visible button adds nothing to view
            	// state.
            	return b == null;
            }
            set {
                bool canChange = true;
                if ( this.ToolBar != null) {
                    // AJAX Optimization
                    // Compare with the current value. If it's the same as before -
                    // there's no reason for us to disable the button again.
                    bool currValue = (this.ViewState["Viz"] == null);
                    // The toolbar is consulted only when the value actually changes, and it can
                    // veto the change. Without a toolbar the change is always applied.
                    if (currValue != value)
                        canChange = this.ToolBar.OnVisibleChanging( this, value );
                }
                if ( canChange )
                    this.ViewState["Viz"] = (value) ? null : ((object)false);
            }
        }
        #endregion Visible
        #region Clone
        /// <summary> 
        /// This method returns a deep copy of this TBarButton object. Please note that most properties that reference another object,
        /// including if you are using the data binding features, are shallow copied. The reasoning behind this default behavior for this method
        /// is that you typically use the clone method to maintain a set of duplicated buttons that simply reference the very same images and text.
        /// </summary>
        /// <returns>The Clone method returns a reference to the new TBarButton object.</returns>
        public Object Clone() {
            // The styles are rebuilt as new instances, so the clone and the original do not share
            // style objects.
            TBarButton button = (TBarButton)base.Clone();
            // DefaultStyle, SelectedStyle and HoverStyle never return null, so these copies always
            // run. Reading them also creates any missing styles on the original.
            if (this.DefaultStyle != null) {
                button.DefaultStyle = new Infragistics.WebUI.Shared.Style();
                button.DefaultStyle.CopyFrom(this.DefaultStyle);
            }
            if (this.SelectedStyle != null) {
                button.SelectedStyle = new Infragistics.WebUI.Shared.Style();
                button.SelectedStyle.CopyFrom(this.SelectedStyle);
            }
            if (this.HoverStyle != null) {
                button.HoverStyle = new Infragistics.WebUI.Shared.Style();
                button.HoverStyle.CopyFrom(this.HoverStyle);
            }
            // The image assignments go through the setters, so the clone's "specified" flags are
            // all set, even when the copied value is null.
            button.DisabledImage = this.DisabledImage != null ? string.Copy(this.DisabledImage) : null;
            button.HoverImage = this.HoverImage != null ? string.Copy(this.HoverImage) : null;
            button.Image = this.Image != null ? string.Copy(this.Image) : null;
            button.SelectedImage = this.SelectedImage!= null ? string.Copy(this.SelectedImage) : null;
            button.TargetFrame = this.TargetFrame!= null ? string.Copy(this.TargetFrame) : null;
            button.TargetURL = this.TargetURL!= null ? string.Copy(this.TargetURL) : null;
            button.Text = this.Text != null ? string.Copy(this.Text) : null;
            button.ToolTip = this.ToolTip != null ? string.Copy(this.ToolTip) : null;
            button.Tag = this.Tag;
            // Enabled is assigned through its setter, so the toolbar-disabled check applies when
            // the clone has an initialized toolbar.
            button.Enabled = this.Enabled;
            button.ImageAlign = this.ImageAlign;
            // Selected is assigned through its setter, so the group exclusivity and the
            // change-flag logic apply to the clone if it already has a parent.
            button.Selected = this.Selected;
            button.TabIndex = this.TabIndex;
            button.AutoPostBack = this.AutoPostBack;
            button.AccessKey = this.AccessKey;
            return button;
        }
        #endregion Clone

        public override string ToString() {
            // The caption is shown in double quotes, for example Button ("Save").
            return "Button (\"" + this.Text + "\")";
        }


		#region IStateManager Members implementation

		bool IStateManager.IsTrackingViewState
		{
			get { return this.IsTrackingViewState; }
		}

		/// <summary>
		/// Loads previously saved viewstate (called by ASP.NET framework after control initialization)
		/// </summary>
		/// <param name="savedState"></param>
		/// 
		void IStateManager.LoadViewState( object savedState ) 
		{
			object[] states = null;
			object savedButtonState = null;

			if ( savedState != null ) 
			{
				states = (object[])savedState;
				// The saved state must be the four-slot array built by SaveViewState, in the order
				// button, default style, selected style, hover style. Any other length is
				// rejected, so the two methods have to change together.
				if ( states.Length != 4 ) {
					throw new ArgumentException( SR.GetString("LE_V2_Exception_3") );
				}
				savedButtonState = states[0];
			}

			// The button's own state is loaded even when savedState is null. In that case a null
			// is passed through and the styles keep what they already hold.
			this.LoadViewState( savedButtonState );

			// Each style slot is optional, because SaveViewState stores a style only when it has
			// content. Reading the style property here creates the style if it does not exist yet.
			if ( states != null && states[1] != null ) 
			{
				((IStateManager)this.DefaultStyle).LoadViewState( states[1] );
			}

			if ( states != null && states[2] != null ) 
			{
				((IStateManager)this.SelectedStyle).LoadViewState( states[2] );
			}
			
			if ( states != null && states[3] != null ) 
			{
				((IStateManager)this.HoverStyle).LoadViewState( states[3] );
			}

			
		}


		/// <summary>
		/// Gets the current viewstate for this Item (called by the ASP.NET framework during control SaveViewState event)
		/// </summary>
		/// <returns>ViewState to save</returns>
		object IStateManager.SaveViewState() 
		{
			
			object buttonState = null;
			object defaultStyleState = null;
			object selectedStyleState = null;
			object hoverStyleState = null;
			
			
			
			// save view state of the button
			buttonState = this.SaveViewState();
			
			// An empty style with no CssClass is never saved, so style changes that leave it empty
			// are not persisted.
			if ( this.HasDefaultStyle ) 
			{
				defaultStyleState = ((IStateManager)this.DefaultStyle).SaveViewState();
			}

			if ( this.HasSelectedStyle ) 
			{
				selectedStyleState = ((IStateManager)this.SelectedStyle).SaveViewState();
			}

			if ( this.HasHoverStyle ) 
			{
				hoverStyleState = ((IStateManager)this.HoverStyle).SaveViewState();
			}

			// When the button and all three styles have nothing to save, null is returned instead
			// of an array of nulls. LoadViewState then gets null and skips every style slot.
			if ( buttonState != null || 
				 defaultStyleState != null || 
				 selectedStyleState != null ||
				 hoverStyleState != null ) {

				object[] tmpState = 
					new object[] {	buttonState,
									defaultStyleState,
									selectedStyleState,
									hoverStyleState };
				return tmpState;
			} else return null;			
			
		}


		/// <summary>
		/// Called by the ASP.NET framework at Control StateManagement Event
		/// </summary>
		void IStateManager.TrackViewState() 
		{
			// Reading the three style properties here creates any missing style. This means every
			// style tracks changes from this point on.
			this.TrackViewState();
			((IStateManager)this.DefaultStyle).TrackViewState();
			((IStateManager)this.SelectedStyle).TrackViewState();
			((IStateManager)this.HoverStyle).TrackViewState();
		}
		#endregion IStateManager Member implementataion			


         /// <summary>
         /// This is an immutable copy of which image properties were explicitly set or reset at the
         /// time the provider was attached.
         /// </summary>
         private class SpecifiedFlagProvider : IButtonImagePropertySpecifiedFlagProvider
        {
            private bool mDefaultImageSpecified = false;
            private bool mSelectedImageSpecified = false;
            private bool mHoverImageSpecified = false;
            private bool mDisabledImageSpecified = false;

            public SpecifiedFlagProvider(
                bool defaultImageSpecified, 
                bool selectedImageSpecified, 
                bool hoverImageSpecified,
                bool disabledImageSpecified)
            {
                this.mDefaultImageSpecified = defaultImageSpecified;
                this.mSelectedImageSpecified = selectedImageSpecified;
                this.mHoverImageSpecified = hoverImageSpecified;
                this.mDisabledImageSpecified = disabledImageSpecified;
            }

            public bool IsDefaultImageSpecified { get { return this.mDefaultImageSpecified; } }
            public bool IsSelectedImageSpecified { get { return this.mSelectedImageSpecified; } }
            public bool IsHoverImageSpecified { get { return this.mHoverImageSpecified; } }
            public bool IsDisabledImageSpecified { get { return this.mDisabledImageSpecified; } }
       
        }


    }
}
