namespace Infragistics.WebUI.UltraWebListbar
{
	using System;
	using System.Web;
	using System.Web.Caching;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	
	using System.Collections;
	using System.ComponentModel;
	
	using Infragistics.WebUI.Shared;
	using Style = Infragistics.WebUI.Shared.Style;

	/// <summary>
	/// Class that represents a group of a Listbar Web Control.
	/// </summary>
	public class Group : KeyedObjectBase, IStateManager, INamingContainer, ICustomTypeDescriptor
	{
		#region Private Vars

		// Put all the access keys under one const to make it
		// easier to maintain.
		//
		private const string AccessKeyID = "A";

		// Persisted the group style, header appearance, button style, button hover
		// style, button selected style. These were specified as standard attributes
		// on the group tag but the UserControlUrl and template attributes don't
		// get initialize until well after the style and header attributes are
		// initialized which would result in the style and header appearance
		// properties getting reinitialized because of the css classes.
		//

		internal Style groupStyle = new Style();

		#region DefaultItemStyle

		internal Style defaultItemStyle = new Style();
		internal Style defaultItemSelectedStyle = new Style();
		internal Style defaultItemHoverStyle = new Style();

		#endregion // DefaultItemStyle

		#region ButtonStyle

		internal Style buttonStyle = new Style();
		internal Style buttonHoverStyle = new Style();
		internal Style buttonSelectedStyle = new Style();

		#endregion // ButtonStyle

		#region VisibleIndex

		internal int visibleIndex = -1;

		#endregion // VisibleIndex

		internal Groups ownerGroups;
		internal Items items;

		internal UserControl userControl;

		internal HeaderAppearance headerAppearance;
		private ITemplate template;
		internal TemplateGroup templateGroup;
		// Added following internal vars as a solution for the styles problem.
		//
		internal bool needCreateChildControl;
		internal bool templateSetInternally;

		// Added post change event's to be fired when the state changes after initial
		// page load. Keep track the change of grouped state of each group.
		//
		internal PostChange postChangeGroupState;

		// Cache the CSS class names associated with a group in here.
		//
		internal string[] cssNames;

		private bool isTrackingViewState;
		private StateBag _viewState;

		#endregion //Private Vars

		#region Constructors

		/// <summary>
		/// Object constructor.
		/// </summary>
		public Group() : base()
		{
			// The items collection is created with this group as its owner, before any state is
			// set.
			items = new Items(this);
			// This alignment is written into the StateBag explicitly, which is different from the
			// getter's empty-string default.
			TextAlign = "Left";
			// The default text comes from the string resources. The two-argument constructors
			// overwrite it.
			Text = SR.GetString("GroupTextDefault");
		}

		/// <summary>
		/// Object constructor.
		/// </summary>
		public Group(string text) : this()
		{
			this.Text = text;
		}
        
		/// <summary>
		/// Object constructor.
		/// </summary>
		public Group(string text, string key) : this(text)
		{
			this.Key = key;
		}

		/// <summary>
		/// Object constructor.
		/// </summary>
		/// <param name="text">The text of the Group.</param>
		/// <param name="style">Is a prebuilt default style used when the Group is collapsed.</param>
		public Group(string text, Style style) : this(text)
		{
			// A null style leaves the constructor-created empty styles in place. Otherwise the
			// same instance becomes the button style, and the hover and selected styles receive
			// copies of its settings.
			if (style != null)
			{
				this.ButtonStyle = style;
				this.ButtonHoverStyle.CopyFrom(style);
				this.ButtonSelectedStyle.CopyFrom(style);
			}
		}

		#endregion

		#region UserControl

		/// <summary>
		/// The <see cref="UserControl"/> determined by the UserControlUrl and instantiated at runtime.
		/// </summary>
		[LocalizedDescription("LD_Group_P_UserControl")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(null)]
		[LocalizedCategory("LC_Data")]
		public UserControl UserControl 
		{ 
			get 
			{ 
				// We need to make sure the groups are recreated before we return the
				// user control since user control is created when the groups are
				// getting created.
				//
				this.Control.EnsureChildControls( );

				return userControl; 
			} 
		}
        
		#endregion
        		
		#region ToolTip

		/// <summary>
		/// The tooltip text displayed for the Group.
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[Localizable(true)]
		[LocalizedCategory("LC_Appearance")]
		[LocalizedDescription("LD_Group_P_ToolTip")]
		public string ToolTip 
		{ 
			get 
			{ 
				object oToolTip = ViewState["tooltip"];

				if (oToolTip != null)
					return (string)oToolTip;

				return "";
			}

			set { ViewState["tooltip"] = value; }
		}

		#endregion
		
		#region Enabled
		
		/// <summary>
		/// Returns true if the group is enabled for user interaction .  
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue(true)]
		[LocalizedCategory("LC_Behavior")]
		[LocalizedDescription("LD_Group_P_Enabled")]
		public bool Enabled 
		{
			get 
			{ 
				object oEnabled = ViewState["enabled"];

				// An unset value reads as true. The same holds for Expanded.
				return (oEnabled == null || (bool)oEnabled); 
			}
			set 
			{ 
				ViewState["enabled"] = value;
			}
		}
		
		#endregion

		#region UserControlUrl
		
		/// <summary>
		/// Corresponds to HREF/SRC attribute that, in conjunction with the 
		/// <b>Tag</b> attribute value, is used to determine which user control  
		/// to instantiate at runtime. 
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue(null)]
		[LocalizedDescription("LD_Group_P_UserControlUrl")]
		[LocalizedCategory("LC_Data")]
		public string UserControlUrl
		{ 		
			get 
			{ 
				object oUserControl = ViewState["UserControl"]; 

				if ( oUserControl != null )
					return (string)oUserControl;

				// An unset URL reads as null, not empty. The setter treats null and "" alike.
				return null;	
			} 

			set 
			{             
				// Solution to the Styles problem is setting the following flag
				// that specifies that template need to be recreated next time
				// we call EnsureChildControls. This is needed because the
				// styles are not persisted on the groups and items, and when 
				// they are initialized, if the templates are already recreated,
				// then they (templates) end up getting recreated again by the
				// style initialization because of the CssStyleChange event
				// being fired when the CSS class is initialized. I could have
				// fixed this by calling TemplateHelpers.RecreateTemplates
				// in the CreateChildControl instead of when the styles are
				// initialized, but this solution lets us use separate versions
				// of templates for the listbar, explorerbar and file manager
				// controls. Otherwise we will have to write solution specific
				// logic in the templates by referencing the control property
				// of the listbar for instance and digging it for specific
				// properties.
				//
				this.needCreateChildControl = (string)ViewState["UserControl"] != value;


				if ( !this.needCreateChildControl )
				{
					return;
				}

				// Clearing a URL that was never set needs no rebuild. Clearing one that was
				// previously set still does.
				if ( null == value || value.Length <= 0 )
				{
					if ( null == ViewState["UserControl"] )
						this.needCreateChildControl = false;
				}

				ViewState["UserControl"] = value;

				// If the listbar has already created its child controls then we need to
				// recreate our child controls by calling EnsureChildControls as we did
				// before.
				//
				if ( null != this.templateGroup
					&& null != this.Control && null != this.Control.Controls
					&& this.Control.Controls.Count > 0
					&& this.Control.Controls.Contains( this.templateGroup ) )
				{
					// The container is removed and the template cleared before
					// EnsureChildControls, so the rebuild creates new controls from the new URL
					// instead of reusing the old ones.
					this.Control.Controls.Remove( this.templateGroup );
					this.template = null;
					this.Control.EnsureChildControls( );
				}
            
			}
		}
        
		#endregion		
		
		#region Expanded

		/// <summary>
		/// Returns the expanded state of the group.
		/// Group expanded condition requires one group always be expanded if all groups
		/// are collapsed.  In this case, the minimum group (beginning with zero) is set
		/// to be the default where and Expdanded == true.  
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue(true)]
		[HideFromType(ViewType.Listbar)]
		[LocalizedCategory("LC_Appearance")]
		[LocalizedDescription("LD_Group_P_Expanded")]
		public bool Expanded 
		{ 
			get 
			{ 
				object oExpanded = ViewState["Expanded"];

				return (oExpanded == null || (bool)oExpanded);
			}
			set 
			{ 
				// Added following code for exhanced performnace when style properties are 
				// set that have postchange being on. postChangeGroupState variable will
				// be read in the Control_CssClassChanged event assuming postchange is on.
				// In the event the value of postChangeGroupState is used to determine
				// whether to call EnsureChildControls again in the event.
				// 
				if ( null != this.Control && PostChange.On == this.Control.postChangeValidate && Expanded != value )
				{
					this.Control.postChangeGroupState = PostChange.On;
					// This records the new state: On for expanded, Off for collapsed.
					this.postChangeGroupState = value ? PostChange.On : PostChange.Off;
				}

				ViewState["Expanded"] = value;
			}
		}
		
		#endregion Expanded

		#region TargetUrl

		/// <summary>
		/// Path of the HTML document to display in the target frame.
		/// </summary>
		[DefaultValue("")]
		[LocalizedCategory("LC_Behavior")]
		[LocalizedDescription("LD_Group_P_TargetUrl")]
		public string TargetUrl
		{
			get
			{
				object oTargetUrl = ViewState["targetUrl"];
				
				if (oTargetUrl != null)
					return (string)oTargetUrl;

				return "";
			}

			set {ViewState["targetUrl"] = value;}
		}

		#endregion //TargetUrl

		#region TargetFrame
		/// <summary>
		/// Name of the HTML frame to display the TargetUrl document in.  
		/// </summary>
		[DefaultValue("")]
		[LocalizedCategory("LC_Behavior")]
		[LocalizedDescription("LD_Group_P_TargetFrame")]
		public string TargetFrame
		{
			get
			{
				object oTargetFrame = ViewState["targetFrame"];
				
				if (oTargetFrame != null)
					return (string)oTargetFrame;

				return "";
			}

			set {ViewState["targetFrame"] = value;}
		}

		#endregion //TargetFrame

		#region Key
        
		/// <summary>
		/// Key value.
		/// </summary>
		[LocalizedDescription("LD_Group_P_Key")]
		[LocalizedCategory("LC_Data")]
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		public override string Key
		{
			get
			{
				// App Verifier says keys should be non-empty strings. Can't use this when
				// the key is not set since we have logic that changes the key when the
				// items get serialized. So handled it in the Groups.OnGroupRemoved
				// method by making sure that the key doesn't become NULL or "".
				//
				
				object oKey = ViewState["Key"];
				// An unset key reads as empty. SaveViewState still writes that empty key into slot
				// 10.
				if (oKey != null)
					return (string)oKey;

				return "";
			}

			set {ViewState["Key"] = value;}
		}

		#endregion //Key
		
		#region Text
		
		/// <summary>
		/// The text content of the Group.
		/// </summary>
		[LocalizedCategory("LC_Appearance")]
		[LocalizedDescription("LD_Group_P_Text")]
		[Localizable(true)]
		public string Text 
		{ 
			get 
			{ 
				object oText = ViewState["text"];
		
				if (oText != null)
					return (string)oText;

				return "";
			}

			set {ViewState["text"]=value;}
		}

		#endregion

		#region ItemSelectionStyle

		/// <summary>
		/// Specifies item selection style for this group's header.     
		/// Possible values are: <b>None, Simple, Solid</b>.       
		/// </summary>
		[DefaultValue(ItemSelectionStyle.NotSet)]
		[LocalizedCategory("LC_Behavior")]
		[LocalizedDescription("LD_Group_P_ItemSelectionStyle")]
		public ItemSelectionStyle ItemSelectionStyle
		{
			get
			{
				object oItemSelectionStyle = ViewState["itemSelectionStyle"];
				if(oItemSelectionStyle != null)
					return (ItemSelectionStyle)oItemSelectionStyle;

				return ItemSelectionStyle.NotSet;
			}

			set {ViewState["itemSelectionStyle"] = value;}
		}

		#endregion

		#region Group ItemIconStyle
        
		/// <summary>
		/// Specifies icon styles, either <b>Flat</b> or <b>3D</b> which is the default. 
		/// The icon stlye supplied at the group level takes precidence at the control level   
		/// which takes precidence at the item level. It is important to note that
		/// a value of <b>NotSet</b> indicates there is no style present.       
		/// </summary>
		[LocalizedCategory("LC_Behavior")]
		[DefaultValue(ItemIconStyle.NotSet)]
		[LocalizedDescription("LD_Group_P_ItemIconStyle")]
		public ItemIconStyle ItemIconStyle
		{
			get
			{
				object oItemIconStyle = ViewState["itemIconStyle"];

				if (oItemIconStyle != null)
					return (ItemIconStyle)oItemIconStyle;

				return ItemIconStyle.NotSet;
			}
		
			set { ViewState["itemIconStyle"] = value;}
		}

		#endregion //Group ItemIconStyle
		
		#region Tag

		/// <summary>
		/// User defined object that is included in the XmlSerialized <b>WebListBar</b> control.
		/// This information can be inspected when processing server postbacks.
		/// </summary>
		[LocalizedCategory("LC_Data")]
		[LocalizedDescription("LD_Group_P_Tag")]
		[DefaultValue(null)]
		[TypeConverter(typeof(Infragistics.WebUI.Design.TagConverter))]
		public object Tag
		{
			get 
			{
				// The StateBag persists the tag, so it must be a type that ViewState can
				// serialize.
				return ViewState["tag"];
			}
			set 
			{ 
				ViewState["tag"] = value;
			}
		}
		#endregion //Tag

		#region TextAlign

		/// <summary>
		/// Text alignment within the <b>Group</b> header region.
		/// </summary>
		[Editor(  typeof(Infragistics.WebUI.Shared.TextAlignEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue("")]
		[LocalizedCategory("LC_Appearance")]
		[LocalizedDescription("LD_Group_P_TextAlign")]
		public string TextAlign
		{
			get
			{
				object oTextAlign = ViewState["textAlign"];

				if (oTextAlign != null)
					return (string)oTextAlign;

				return "";
			}	
				
			set {ViewState["textAlign"] = value;}
				
		}	

		#endregion //TextAlign

		#region ImageTextAlign

		/// <summary>
		/// Specifies the <b>Group.ImageUrl</b> alignment within the <b>Group</b> header.
		/// </summary>
		[LocalizedDescription("LD_Group_P_ImageTextAlign")]
		[LocalizedCategory("LC_Appearance")]
		[DefaultValue(ImageTextAlign.NotSet)]
		public ImageTextAlign ImageTextAlign
		{
			get
			{
				object oImageTextAlign = ViewState["imageTextAlign"];
				if(oImageTextAlign != null)
					return (ImageTextAlign)oImageTextAlign;

				return ImageTextAlign.NotSet;
			}
		
			set {ViewState["imageTextAlign"] = value;}
		}
		#endregion ImageTextAlign

		#region ItemAlign

		/// <summary>
		/// Controls the horizontal alignment of items in a <b>Group</b>.<p> 
		/// Setting to <b>Left</b> results in all items being left aligned.  Setting to <b>Center</b> results in items displaying in the center.   
		/// Setting to <b>Right</b> results in the item being right aligned.</p>
		/// </summary>
		[Editor(  typeof(Infragistics.WebUI.Shared.TextAlignEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[DefaultValue("Center")]
		[LocalizedCategory("LC_Appearance")]
		[LocalizedDescription("LD_Group_P_ItemAlign")]
		public string ItemAlign
		{
			get
			{
				object oItemAlign = ViewState["align"];

				if (oItemAlign != null)
					return (string)oItemAlign;

				// An unset value reads as "Center", which matches the DefaultValue attribute.
				return "Center";
			}
				
			set {ViewState["align"] = value;}
				
		}
        		
		#endregion //ItemAlign

		#region ID

		/// <summary>
		/// Returns the group id. The value of ID is composed of "Group_" with
		/// the integer index of the group appended to it.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("LD_Group_P_ID")]
		public string ID 
		{
			get 
			{
				// The ID depends on the current position in the collection, so it changes when
				// groups are inserted or removed ahead of this one. For example, the third group
				// is "Group_2". The owning collection must be set.
				return "Group_" + this.ownerGroups.index(this);
			}
		}
		#endregion //ID

		#region AccessKey

		/// <summary>
		/// Property: AccessKey.
		/// This property allows the user to implement "hot" keys to access this group.
		/// Value of the accesskey is a single character.  
		/// E.g. AccessKey='x'.  In the application, 'alt-x' executes the accesskey, setting selection to this group.
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue("")]
		[LocalizedCategory("LC_Behavior")]
		[LocalizedDescription("LD_Group_AccessKey")]
		public string AccessKey
		{
			get 
			{
				object oAccessKey = ViewState[AccessKeyID];

				// A stored value that is not a string reads as empty.
				if (oAccessKey is string)
					return (string)oAccessKey;
				else
					return String.Empty;
			}
			set 
			{
				// Null, empty and single-character values are accepted. Anything longer throws
				// before the StateBag is touched.
				if ( value != null && value.Length > 1 )
					throw new System.ArgumentException(SR.GetString("LE_AccessKeyLength")); 

				this.ViewState[AccessKeyID] = value;
			}
		}
		#endregion //AccessKey

		#region Index

		/// <summary>
		/// Index of the group in its collection.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Index 
		{ 
			get 
			{
				// A group not yet added to a collection reports -1.
				if ( null != ownerGroups )
					return ownerGroups.IndexOf( this );
				return -1;
			}
		}

		#endregion //Index

		#region VisibleIndex

		/// <summary>
		/// VisibleIndex determines the order in which grouped are displayed.  
		/// This property provides programmatic reordering by changing the VisibleIndex property.  
		/// By default VisibleIndex == index, so, the groups are placed in the order created.   
		/// </summary>
		[NotifyParentProperty(true)]
		[DefaultValue(-1)]
		[HideFromType(ViewType.Listbar)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[LocalizedDescription("LD_Group_P_VisibleIndex")]
		[LocalizedCategory("LC_Advanced")]
		public int VisibleIndex 
		{
			get 
			{
				// We need to keep the vactor of visible indices in synch with the
				// groups array. We should also synch the indices in the vector whenever
				// the groups are cleared (for instance, when the loading event handler
				// sets the listbar to another listbar). Also, we might
				// have duplicate indices or some indices might not contain any valid
				// indices. We need to take care of all these cases.
				// In the get accessor of the visible index we merely make sure the
				// vector is in synch with the groups array and that the indicies in
				// the vector are not duplicated. 
				// We don't have to do the rest ie don't have to reassign indicies
				// to the groups that have visible index set to -1, range checking etc.
				// because when the groups are in their show order (as they would be 
				// in the above case) those things will take care of themselves. Here
				// we only care about keeping the visible indicies vector in synch 
				// with the group array.
				// 
				int origIndex = this.ownerGroups.IndexOf( this );
				
				if ( null != Control.visibleIndicies )
				{
					// If the visible index is repeated then we need to set it to some
					// value that hasn't been used yet.
					//
					if ( ( Control.visibleIndicies.Count > origIndex && null != Control.visibleIndicies[origIndex] )
						|| null == this.ownerGroups )
						return (int)Control.visibleIndicies[origIndex];
					else if ( Control.visibleIndicies.Contains( origIndex ) )
					{
						// Find the next unassigned index.
						//
						for ( int i = 0; i < this.ownerGroups.Count; i++ )
						{
							// Find the index that is not used by any groups.
							if ( !Control.visibleIndicies.Contains( i ) )
							{
								origIndex = i;
								break;
							}
						}
					}
				}

				// Call the property's set accessor to set it back to the
				// group indicies vector.
				//
				this.VisibleIndex = origIndex;

				return origIndex;
			}
			
			set 
			{ 
				// Since the groups can be reordered with the mouse on the end user interface,
				// we need to add supported for reordering groups programmatically.
				//
				if ( null == Control.visibleIndicies )
					Control.visibleIndicies = new ArrayList( );

				// Set the values at the existing index to null if it exists in the vector.
				//
				int existingIndex = Control.visibleIndicies.IndexOf( value );
				if ( existingIndex > -1 )
					Control.visibleIndicies[ existingIndex ] = null;

				// Expand the visible indices if need be.
				//
				if ( this.Index >= Control.visibleIndicies.Count )
				{
					// The list is padded with nulls up to this group's position, so the indexed
					// store below stays in range. For example, a count of 2 and index 4 adds three
					// nulls.
					while ( Control.visibleIndicies.Count <= this.Index )
						Control.visibleIndicies.Add( null );
				}
				
				// Store the visible index in the control's array of visible indicies.
				//
				Control.visibleIndicies[ this.ownerGroups.IndexOf( this ) ] = value;

				// We need to store the visible index here too, because we
				// also save it in group.visibleIndex when viewstate is saved.
				//
				this.visibleIndex = value;
			}		

		}
		
		#endregion //VisibleIndex

		#region Template

		/// <summary>
		/// Specify the template that determines the layout of the group.
		/// <p class="body">The template allows developers the ability to add a layout and various controls to a group that are automatically added 
		/// to the <b>Controls</b> collection of the table cell where the group is rendered.  This allows the ability to build group content using
		/// other Microsoft and Ultra Web controls and respond to events normally handled only on a web form.  Refer to
		/// the WebListBar Quick Start Guide for more information on using templates. </p>
		/// </summary>
		[Browsable(false)]
		[TemplateContainer(typeof(TemplateGroup))]
		[TemplateInstance(TemplateInstance.Single)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public ITemplate Template 
		{ 
			get 
			{ 
				return this.template; 
			} 
			set 
			{ 
				// Since the templates are being modified in the listbar, we don't want to
				// recreate the child controls when the template changes. Also added the
				// needCreateChildControl which causes the template to be recreated when
				// the EnsureChildControls of the listbar is called.
				//
				this.template = value;

				// When the template is assigned by the listbar itself, templateSetInternally
				// suppresses the rebuild. That one-shot flag is cleared here, so the next outside
				// assignment rebuilds again.
				if ( null != this.Control && ! this.templateSetInternally )
				{
					this.needCreateChildControl = true;
					this.Control.EnsureChildControls( );
				}
				else
					this.templateSetInternally = false;
			} 
		}

		/// <summary>
		/// Calling this method recreates the child controls within the listbar control when the needCreateChildControl
		/// flag is set. This is used when you need to recreate the template controls and you change a property
		/// that causes a template controls to rerender and call this method after changing such property
		/// to get the latest inner controls for output rendering.
		/// </summary>
		public void ReCreateChildControls()
		{
			// The flag makes EnsureChildControls rebuild the template controls even if the listbar
			// already created them.
			this.needCreateChildControl = true;
			this.Control.EnsureChildControls();
		}		
		#endregion //Template

		#region HeaderAppearance

		// Persisted the header appearance through code serialization rather than as standard attributes.
		// Refer to a bigger comment above this block of code.
		//
		/// <summary>
		/// Returns an object that represents all of the settings for the appearance of the 
		/// header element of the group.
		/// <p> Set <b>HeaderAppearance</b> to a previously created <b>HeaderAppearance</b> element to use settings
		/// from the previously defined header in this group.
		/// </p>
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[LocalizedCategory("LC_Appearance")]
		[HideFromType(ViewType.Listbar)]
		[LocalizedDescription("LD_Group_P_HeaderAppearance")]
		public HeaderAppearance HeaderAppearance 
		{
			get 
			{
				// The header appearance is created on first read, so callers never see null unless
				// null was assigned explicitly.
				if (this.headerAppearance == null)
					this.headerAppearance = new HeaderAppearance();

				return this.headerAppearance;
			}
			set 
			{
				this.headerAppearance = value;
			}
		}

		#endregion //HeaderAppearance

		#region ButtonStyle
        
		/// <summary>
		/// Style used to render the group header in normal state.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("LC_Appearance")]
		[HideFromType(ViewType.ExplorerBar)]
		[LocalizedDescription("LD_Group_P_ButtonStyle")]
		public Style ButtonStyle 
		{        	
			get 
			{
				return this.buttonStyle;
			}

			set 
			{
				this.buttonStyle = value;
			}
		}

		#endregion //ButtonStyle

		#region ButtonSelectedStyle

		/// <summary>
		/// Style used to display only the selected group header.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("LC_Appearance")]
		[HideFromType(ViewType.ExplorerBar)]
		[LocalizedDescription("LD_Group_P_ButtonSelectedStyle")]
		public Style ButtonSelectedStyle
		{
			get 
			{
				return this.buttonSelectedStyle; 
			}

			set {this.buttonSelectedStyle = value;}
		}

		#endregion //ButtonSelectedStyle

		#region ButtonHoverStyle

		/// <summary>
		/// Style used to display the group header when the hovered.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("LC_Appearance")]
		[HideFromType(ViewType.ExplorerBar)]
		[LocalizedDescription("LD_Group_P_ButtonHoverStyle")]
		public Style ButtonHoverStyle 
		{
			get 
			{
				return this.buttonHoverStyle; 
			}

			set {this.buttonHoverStyle = value;}
		}

		#endregion //ButtonHoverStyle

		#region DefaultItemStyle

		/// <summary>
		/// Default style to apply to items in a group.  Provides a mechanism to set a common style
		/// for a group's items.  Individual item styles take precedence over default item styles.
		/// For each properties setting, if the group's item's style doesn't have a setting (is empty)
		/// then the groups's default item style setting is used.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("LC_Item Defaults")]
		[LocalizedDescription("LD_Group_P_DefaultItemStyle")]
		public Style DefaultItemStyle 
		{
			get 
			{
				return this.defaultItemStyle; 
			}

			set {this.defaultItemStyle = value;}
		}

		#endregion //DefaultItemStyle

		#region DefaultItemSelectedStyle

		/// <summary>
		/// Default style to apply to the selected items in a group.  Provides a mechanism
		/// to set a common style for a group's item selection.  Individual item styles take
		/// precedence over default item styles. For each properties setting, if the group's
		/// item's style doesn't have a setting (is empty) then the groups's default item
		/// style setting is used.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("LC_Item Defaults")]  
		[LocalizedDescription("LD_Group_P_DefaultItemSelectedStyle")]
		public Style DefaultItemSelectedStyle 
		{
			get 
			{
				return this.defaultItemSelectedStyle; 
			}

			set {this.defaultItemSelectedStyle = value;}
		}

		#endregion //DefaultItemSelectedStyle

		#region DefaultItemHoverStyle

		/// <summary>
		/// Default style to apply to items in a group when the cursor hovers over.  Provides a mechanism
		/// to set a common style for a group's item mouse over.  Individual item styles take precedence
		/// over default item styles.  For each style attribute, if the group's item style is empty,
		/// the groups's default item style attribute is used.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("LC_Item Defaults")]
		[LocalizedDescription("LD_Group_P_DefaultItemHoverStyle")]
		public Style DefaultItemHoverStyle 
		{
			get 
			{
				return this.defaultItemHoverStyle; 
			}

			set {this.defaultItemHoverStyle = value;}
		}

		#endregion //DefaultItemHoverStyle

		#region GroupStyle
        
		/// <summary>
		/// Used to define look of the group element.  Contains border, background color, etc.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[Editor("Infragistics.WebUI.Design.StyleEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(System.Drawing.Design.UITypeEditor))]
		[LocalizedCategory("LC_Appearance")]
		[LocalizedDescription("LD_Group_P_GroupStyle")]
		public Style GroupStyle 
		{
			get 
			{
				return this.groupStyle; 
			}

			set {this.groupStyle = value;}
		}

		#endregion //GroupStyle

		#region Control

		/// <summary>
		/// Returns a reference to the parent <b>Listbar</b> control.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public UltraWebListbar Control
		{
			get 
			{ 
				// A detached group has no listbar. Members that call methods on Control require
				// the group to be in a collection that belongs to a listbar.
				if ( this.ownerGroups == null )
					return null;

				return this.ownerGroups.Control; 
			}   
		}			

		#endregion Control 

		#region Items
        
		/// <summary>
		/// Collection of items in this group.
		/// </summary>
		[LocalizedDescription("LD_Group_P_Items")]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[LocalizedCategory("LC_Data")]
		[Editor("Infragistics.WebUI.UltraWebListbar.Design.GroupsEditor, Pelvalio.WebUI.UltraWebListbar.v6.2.Design, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb", typeof(System.Drawing.Design.UITypeEditor))]
		public Items Items 
		{ 
			get
			{
				return this.items; 
			}
		}

		#endregion //Items

		#region Methods
		#region HasXXXStyle Methods
        
		internal bool HasDefaultItemStyle()
		{
			// Make sure style object wasn't null
			//
			return DefaultItemStyle != null && ( ! DefaultItemStyle.IsEmpty() || HasCssClass( DefaultItemStyle ) );
		}
		
		internal bool HasDefaultItemHoverStyle()
		{
			// Make sure style object wasn't null
			//
			return DefaultItemHoverStyle != null && ( ! DefaultItemHoverStyle.IsEmpty() || HasCssClass( DefaultItemHoverStyle ) );
		}

		internal bool HasDefaultItemSelectedStyle()
		{
			// Make sure style object wasn't null
			//
			return DefaultItemSelectedStyle != null && ( ! DefaultItemSelectedStyle.IsEmpty() || HasCssClass( DefaultItemSelectedStyle ) );
		}

		internal bool HasButtonStyle()
		{
			// Make sure style object wasn't null
			//
			return ButtonStyle != null && ( ! ButtonStyle.IsEmpty() || HasCssClass( ButtonStyle ) );
		}

		internal bool HasButtonHoverStyle()
		{
			// Make sure style object wasn't null
			//
			return ButtonHoverStyle != null && ( ! ButtonHoverStyle.IsEmpty() || HasCssClass( ButtonHoverStyle ) );
		}

		internal bool HasButtonSelectedStyle()
		{
			// Make sure style object wasn't null
			//
			return ButtonSelectedStyle != null && ( ! ButtonSelectedStyle.IsEmpty( ) || HasCssClass( ButtonSelectedStyle ) );
		}

		internal bool HasGroupStyle()
		{
			// Make sure style object wasn't null
			//
			return GroupStyle != null && ( ! GroupStyle.IsEmpty() || HasCssClass( GroupStyle ) );
		}

		internal bool HasHeaderAppearance()
		{
			// HeaderAppearance reads the field, not the property, so that checking does not create
			// an empty instance.
			return null != this.headerAppearance  && ! this.headerAppearance.IsEmpty;
		}

		private bool HasCssClass( Style style )
		{
			// A style counts as present when it has a non-empty CSS class, even if all of its
			// other settings are empty.
			return null != style.CssClass && style.CssClass.Length > 0;
		}
		#endregion //HasXXXStyle Methods
		# region Style Resolution

		internal ItemIconStyle ResolveItemIconStyle()
		{
			// NotSet on the group defers to the listbar's setting. Any explicit value on the group
			// wins.
			if (ItemIconStyle == ItemIconStyle.NotSet)
				return this.Control.ItemIconStyle2;

			return ItemIconStyle;
		}

		internal ItemSelectionStyle ResolveItemSelectionStyle()
		{						
			// NotSet defers to the listbar in the same way as the icon style above.
			if ( this.ItemSelectionStyle == ItemSelectionStyle.NotSet )
				return this.Control.ItemSelectionStyle2;

			return ItemSelectionStyle;
		}

		#endregion //Style Resolution

		#region FindControl

		/// <summary>
		/// This method searches the current naming container for a server control with the specified id parameter.
		/// </summary>
		/// <param name="id">The id parameter specifies the "id" or "ID" attribute of the server control.</param>
		/// <returns>A control object.</returns>
		public System.Web.UI.Control FindControl( string id )
		{
			// We need to make sure the groups are recreated before we search
			// the template controls since they are created when the groups are
			// getting created.
			//
			this.Control.EnsureChildControls( );

			// When there is no template container, or it has no child controls, the result is
			// null.
			System.Web.UI.Control ctrl = null;
			if ( null != this.templateGroup && this.templateGroup.HasControls( ) )
				ctrl = this.templateGroup.FindControl( id );
			return ctrl;				
		}
		#endregion FindControl

		#region ToString

		/// <summary>
		/// Create a string representation of the group.  
		/// </summary>
		/// <returns>Group Text</returns>
		public override string ToString()
		{
			// The text is shown in quotes. For example, a group with the text "Mail" gives Group -
			// "Mail".
			return "Group - \"" + this.Text + "\"";
		}
		#endregion //ToString

		#region Reset

		/// <summary>
		/// Restores a group to its default settings.  Deletes all items in the group.
		/// </summary>
		public void Reset() 
		{
			// Dropping the StateBag returns every ViewState-backed property to its getter default
			// on the next read. For example, Text reads "" and Expanded reads true. The style
			// objects and the header appearance are left as they are.
			this._viewState = null;
            
			this.Items.Clear();
		}

		#endregion //Reset

		#endregion //Methods

		//	***** ISTATEMANAGEMENT IMPLEMENTATION *****
		#region ISTATEMANAGEMENT IMPLEMENTATION

		#region IStateManager.ViewState Implementation

		/// <summary>
		/// Used internally to track whether the ViewState object is tracking changes.
		/// </summary>
		protected bool	IsTrackingViewState 
		{
			get { return this.isTrackingViewState; }
			set { this.isTrackingViewState = value; }
		}

		/// <summary>
		/// Gets a StateBag object of the state of this listbar control and implements 
		/// the <see cref="System.Web.UI.IStateManager.ViewState">ViewState</see>
		/// method of the 
		/// <see cref="System.Web.UI.IStateManager">IStateManager</see> interface.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected StateBag ViewState
		{
			get 
			{
				if (this._viewState == null)
				{
					// The StateBag is created on first use. When it is created after tracking has
					// begun, it is told to track as well, so values set from then on are
					// persisted.
					this._viewState = new StateBag (false);
					if (this.IsTrackingViewState)
						((IStateManager)this._viewState).TrackViewState();
				}
				return this._viewState;
			}
		}

		#region SetDirty
		
		internal void SetDirty()
		{
			// Every existing key is marked dirty, together with every non-empty style, the header
			// appearance and each item. The whole group is then written on the next save rather
			// than only the values that changed.
			if (this._viewState != null)
			{
				
				ICollection keys = this._viewState.Keys;
				
				foreach (string key in keys)
				{
					this._viewState.SetItemDirty(key, true);
				}
			}

			if (this.HasButtonHoverStyle())
				this.ButtonHoverStyle.SetDirty();
			if (this.HasButtonSelectedStyle())
				this.ButtonSelectedStyle.SetDirty();
			if (this.HasButtonStyle())
				this.ButtonStyle.SetDirty();
			if (this.HasDefaultItemHoverStyle())
				this.DefaultItemHoverStyle.SetDirty();
			if (this.HasDefaultItemSelectedStyle())
				this.DefaultItemSelectedStyle.SetDirty();
			if (this.HasDefaultItemStyle())
				this.DefaultItemStyle.SetDirty();
			if (this.HasGroupStyle())
				this.GroupStyle.SetDirty();
			if (this.HasHeaderAppearance())
				this.HeaderAppearance.SetDirty();
			if (this.items != null && this.items.Count > 0)
			{
				foreach (Item item in this.items)
				{
					item.SetDirty();
				}
			}
		}
		#endregion //SetDirty

		bool System.Web.UI.IStateManager.IsTrackingViewState
		{
			get { return this.IsTrackingViewState; }
		}

		void System.Web.UI.IStateManager.LoadViewState(object savedState)
		{			
			// The URL is captured before the StateBag is restored so that a change carried in by
			// the postback can be detected after loading.
			string oldUserControlUrl = this.UserControlUrl;

			object[] savedStateArray = null;
			if (savedState == null)
				return;                    

			savedStateArray = (object[])savedState;
    
			// The saved state is a fixed twelve-slot array whose layout matches SaveViewState slot
			// for slot. If one side gains, loses or reorders a slot, the other must change with
			// it, or every postback will throw here.
			if(savedStateArray.Length != 12)
				throw new System.ArgumentException(SR.GetString("LE_InvalidViewstate"));

			// Each slot is loaded only when it holds something. SaveViewState leaves a slot null
			// when a style is empty, when the visible index was never set, or when there is no
			// header appearance. Those members then keep whatever they hold now.
			if (savedStateArray[0] != null)
				((IStateManager)this.ViewState).LoadViewState(savedStateArray[0]);

			if (savedStateArray[1] != null)
				((IStateManager)this.ButtonHoverStyle).LoadViewState(savedStateArray[1]);

			if (savedStateArray[2] != null)
				((IStateManager)this.ButtonSelectedStyle).LoadViewState(savedStateArray[2]);
        
			if (savedStateArray[3] != null)
				((IStateManager)this.ButtonStyle).LoadViewState(savedStateArray[3]);
                
			if (savedStateArray[4] != null)
				((IStateManager)this.DefaultItemHoverStyle).LoadViewState(savedStateArray[4]);
        
			if (savedStateArray[5] != null)
				((IStateManager)this.DefaultItemSelectedStyle).LoadViewState(savedStateArray[5]);

			if (savedStateArray[6] != null)
				((IStateManager)this.DefaultItemStyle).LoadViewState(savedStateArray[6]);
        
			if (savedStateArray[7] != null)
				((IStateManager)this.GroupStyle).LoadViewState(savedStateArray[7]);

			if (savedStateArray[8] != null)
				((IStateManager)this.Items).LoadViewState(savedStateArray[8]);
        
			// This goes through the VisibleIndex setter, not the field, so the control's shared
			// visibleIndicies list is rebuilt for this group's position as well.
			if (savedStateArray[9] != null)
				this.VisibleIndex = (int)savedStateArray[9];

			// The key is restored explicitly, even though it also lives in the StateBag, because
			// slot 10 is always written on save.
			if (savedStateArray[10] != null)
				this.Key = (string)savedStateArray[10];

			if (savedStateArray[11] != null)
				((IStateManager)this.HeaderAppearance).LoadViewState(savedStateArray[11]);
				
			// Ensure child controls if the user control url is modified.
			//
			if ( oldUserControlUrl != this.UserControlUrl )
			{
				// The URL is cleared and then set back so that the setter sees a real change. That
				// makes it raise needCreateChildControl and drop any existing template group
				// before the child controls are rebuilt.
				oldUserControlUrl = this.UserControlUrl;
				this.UserControlUrl = "";
				this.UserControlUrl = oldUserControlUrl;
				// We need to recreate the child controls since this is
				// an existing page request.
				this.Control.EnsureChildControls();
			}                
		}

		
		object System.Web.UI.IStateManager.SaveViewState()
		{
			// The slot layout is: 0 StateBag, 1 button hover, 2 button selected, 3 button, 4 item
			// hover, 5 item selected, 6 item, 7 group style, 8 items, 9 visible index, 10 key, 11
			// header appearance.
			object[] savedStateArray = new object[12];
			if (this._viewState != null)
				savedStateArray[0] = ((IStateManager)this._viewState).SaveViewState();
				
			// FIRST.  If any of our styles are registered to track view state, 
			//then the ViewState StateBag will contain that information so send the 
			//ViewState property.
			// SECOND. Send a null in the list of savedState objects to LoadViewState
			//if the Style isn't SetDirty and therefore not tracking ViewState.
			if (this.HasButtonHoverStyle())
				savedStateArray[1] = ((IStateManager)this.ButtonHoverStyle).SaveViewState();

			// A style is saved only when it has settings or a CSS class. An empty style leaves a
			// null slot, and LoadViewState skips null slots.
			if (this.HasButtonSelectedStyle())
				savedStateArray[2] = ((IStateManager)this.ButtonSelectedStyle).SaveViewState();

			if (this.HasButtonStyle())
				savedStateArray[3] = ((IStateManager)this.ButtonStyle).SaveViewState();
			
			if (this.HasDefaultItemHoverStyle())
				savedStateArray[4] = ((IStateManager)this.DefaultItemHoverStyle).SaveViewState();

			if (this.HasDefaultItemSelectedStyle())
				savedStateArray[5] = ((IStateManager)this.DefaultItemSelectedStyle).SaveViewState();

			if (this.HasDefaultItemStyle())
				savedStateArray[6] = ((IStateManager)this.DefaultItemStyle).SaveViewState();

			if (this.HasGroupStyle())
				savedStateArray[7] = ((IStateManager)this.GroupStyle).SaveViewState();

			if (this.Items != null)
				savedStateArray[8] = ((IStateManager)this.Items).SaveViewState();
			
			// Save the visible index.
			//
			if ( this.visibleIndex > -1 )
				savedStateArray[9] = this.visibleIndex;

			// Save the key in the viewstate.
			//
			savedStateArray[10] = this.Key;

			// The header appearance is created lazily by its getter. The check uses the backing
			// field so that saving never creates an empty one.
			if (HasHeaderAppearance())
				savedStateArray[11] = ((IStateManager)this.HeaderAppearance).SaveViewState();

			return savedStateArray;
		}
		
		void System.Web.UI.IStateManager.TrackViewState()
		{
			// The flag is set first so that a StateBag created later by the ViewState getter
			// starts tracking at once.
			this.IsTrackingViewState = true;

			if (this._viewState != null)
				((IStateManager)this._viewState).TrackViewState();

			// The checks use the backing fields. The button and default item styles are created
			// when the field is initialized, so the checks only fail if a caller has assigned
			// null.
			if (this.buttonHoverStyle != null)
				((IStateManager)this.ButtonHoverStyle).TrackViewState();
            
			if (this.buttonSelectedStyle != null)
				((IStateManager)this.ButtonSelectedStyle).TrackViewState();

			if (this.buttonStyle != null)
				((IStateManager)this.ButtonStyle).TrackViewState();
            
			if (this.defaultItemHoverStyle != null)
				((IStateManager)this.DefaultItemHoverStyle).TrackViewState();

			if (this.defaultItemSelectedStyle != null)
				((IStateManager)this.DefaultItemSelectedStyle).TrackViewState();

			if (this.defaultItemStyle != null)
				((IStateManager)this.DefaultItemStyle).TrackViewState();

			if (this.groupStyle != null)
				((IStateManager)this.GroupStyle).TrackViewState();

			if (this.Items != null)
				((IStateManager)this.Items).TrackViewState();
			
			// No need to track the visible index. We are handling it in our code.
			//

			if (this.headerAppearance != null)
				((IStateManager)this.HeaderAppearance).TrackViewState();
		}

		#endregion // IStateManager.ViewState Implementation

		#region setReferences
		internal void setReferences()
		{
			// The back reference is restored before the items rewire their own references, because
			// they may reach the group through it.
			this.Items.ownerGroup = this;
			this.Items.setReferences();
		}
		#endregion
		#endregion //ISTATEMANAGEMENT IMPLEMENTATION

		#region ICustomTypeDescriptor Members

		/// <summary>
		/// Returns the collection of attributes for the object.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <returns>The collection of attributes for the object.</returns>
		System.ComponentModel.AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this, true);
		}

		/// <summary>
		/// Returns the name of the class for the object.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <returns>The name of the class for the object (a string).</returns>
		string ICustomTypeDescriptor.GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		/// <summary>
		/// Returns the name of the component for the object.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <returns>The name of the component for the object (a string).</returns>
		string ICustomTypeDescriptor.GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		/// <summary>
		/// Returns the type converter for the object.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <returns>The type converter for the object (a TypeConverter).</returns>
		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		/// <summary>
		/// Returns the default event for the object.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <returns>The default event for the object (an EventDescriptor).</returns>
		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		/// <summary>
		/// Returns the default property for the object.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <returns>The default property for the object (a PropertyDescriptor).</returns>
		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		/// <summary>
		/// Returns an editor of the specified type for the object.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <param name="type">The base type of the editor to be returned.</param>
		/// <returns>An editor of the specified type for the object.</returns>
		object ICustomTypeDescriptor.GetEditor(Type type)
		{
			return TypeDescriptor.GetEditor(this, typeof(System.Drawing.Design.UITypeEditor), true);
		}

		/// <summary>
		/// Returns the collection of events for the object.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <returns>The collection of events for the object (an EventDescriptorCollection).</returns>
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		/// <summary>
		/// Returns the collection of events that are filtered using the specified array of attributes, as an EventDescriptorCollection.
		/// </summary>
		/// <remarks>
		/// The implementation just calls into TypeDescriptor, however this could be overloaded
		/// to provide callbacks, etc.  If the property should be show via TypeDescriptor, this
		/// property should be retained.
		/// </remarks>
		/// <param name="attribs">An array of type <see cref="Attribute"/> that will be used as a filter. </param>
		/// <returns></returns>
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attribs)
		{
			return TypeDescriptor.GetEvents(this, attribs, true);
		}

		/// <summary>
		/// Returns the collection of properties for the object.
		/// </summary>
		/// <returns>The collection of properties for the object (a PropertyDescriptorCollection).</returns>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
			// We basically do the same thing as TypeDesriptor, except checking for HideFromType attribute here.

			PropertyDescriptorCollection props = new PropertyDescriptorCollection (null);
			System.ComponentModel.AttributeCollection attributes;
			HideFromTypeAttribute hiderAtt;
			
			foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(this, true))
			{
				if ( prop.Attributes != null )
				{
					attributes = prop.Attributes;

					hiderAtt = (HideFromTypeAttribute)attributes[typeof(HideFromTypeAttribute)];

					// A property is hidden only at design time, and only when its HideFromType
					// attribute names the listbar's current view type. At run time, or outside a
					// designer, every property is returned.
					if (hiderAtt != null && this.Control != null &&
						this.Control.Site != null && this.Control.Site.DesignMode)
					{
						if (hiderAtt.hiddenFrom != this.Control.ViewType)	// if this property says it should only show in a certain type of listbar, and this is not it
							props.Add(prop);	// add it to the list
						//Otherwise, skip it
					}
					else
						props.Add(prop);
				}
				else
					props.Add( prop );
			}
			
			return props;
		}

		/// <summary>
		/// Returns the collection of properties by using the specified array of attributes, as a PropertyDescriptorCollection.
		/// </summary>
		/// <param name="attribs">An array of type Attribute that will be used as a filter.</param>
		/// <returns></returns>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attribs)
		{
			// We basically do the same thing as TypeDesriptor, except checking for HideFromType attribute here.

			PropertyDescriptorCollection props = new PropertyDescriptorCollection (null);
			System.ComponentModel.AttributeCollection attributes;
			HideFromTypeAttribute hiderAtt;
			
			foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(this, attribs, true))
			{
				if ( prop.Attributes != null )
				{
					attributes = prop.Attributes;

					hiderAtt = (HideFromTypeAttribute)attributes[typeof(HideFromTypeAttribute)];

					// This applies the same design-time filtering to the attribute-filtered list.
					if (hiderAtt != null && this.Control != null &&
						this.Control.Site != null && this.Control.Site.DesignMode)
					{
						if (hiderAtt.hiddenFrom != this.Control.ViewType)	// if this property says it should only show in a certain type of panel, and this is not it
							props.Add(prop);	// add it to the list
						//Otherwise, skip it
					}
					else
						props.Add(prop);
				}
				else
					props.Add( prop );
			}
		
			return props;
		}

		/// <summary>
		/// Returns an object that contains the property described by the specified property descriptor.
		/// </summary>
		/// <param name="pd">A PropertyDescriptor that represents the property whose owner is to be found.</param>
		/// <returns></returns>
		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
		{
			// Every property descriptor returned is declared on this group, so the group itself is
			// the owner.
			return this;
		}

		#endregion
	}
}
