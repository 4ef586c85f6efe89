/*
 * Server control for a spell-check dialog. On each request it reads checker options, the text to
 * check and dictionary choices from the posted form, and uses them to configure a checker engine.
 * It then collects every misspelled word with its suggestions and renders HTML buttons, inputs and
 * a text panel, followed by a client-side creation script that drives them. Child controls come
 * from a built-in default layout or from a user template, matched by ID. CreateChildControls runs
 * RequestValues before Render calls GetBadWords, so the engine is configured before checking.
 * Styles come from a style sheet and a shared style repository the control joins in OnInit and
 * leaves in OnPreRender.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;

using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Security.Permissions;

using Infragistics.WebUI.WebSpellChecker;
using Infragistics.WebUI.Shared;
using Infragistics.WebUI.WebControls;
using Style = Infragistics.WebUI.Shared.Style;

namespace Infragistics.WebUI.WebSpellChecker
{
	[
	Designer( "Infragistics.WebUI.WebSpellChecker.Design.WebSpellCheckerDialogDesigner,Pelvalio.WebUI.WebSpellChecker.v6.2.Design, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb" ),
	Infragistics.WebUI.Design.IntellisenseTargetNamespaceAttribute( "http://schemas.infragistics.com/ASPNET/WebControls/WebSpellChecker" ),
	ToolboxData( "<{0}:WebSpellCheckerDialog runat=server></{0}:WebSpellCheckerDialog>" ),
	ToolboxBitmap( typeof(System.Drawing.Bitmap) ),
	TypeConverter( typeof(System.ComponentModel.ExpandableObjectConverter) ),
	LicenseProvider( typeof( Infragistics.WebUI.Shared.UltraLicenseProvider ) ),
	Infragistics.WebUI.Shared.UltraLicense( "WebSpellCheckerDialog" )
    ]
    public class WebSpellCheckerDialog : WebPanelBase, INamingContainer, IUltraLicensedComponent, IProvideStyleSheet
	{	
		// Javascript path names.
		internal const String JS_RootPath = null; // Use the default one.
		/// <summary>
		/// Embedded script resource name; RegisterClientScript passes it to the shared script
		/// helper when JavaScriptDirectory is empty.
		/// </summary>
		internal const String JS_ResourcePath = "Infragistics.WebUI.WebSpellChecker.Js.ig_spellcheckerdialog.js";

		// Style sheet path names.
		internal const String CSS_FileName = "";
		internal const String CSS_RootPath = "";

		// Javascript file names.
		internal const String JS_FileName = "ig_spellcheckerdialog.js";
		/// <summary>
		/// Appended directly to JavaScriptDirectory, so that directory must end with a separator;
		/// "scripts/" gives "scripts/ig_shared.js".
		/// </summary>
		internal const String JS_CommonFileName = "ig_shared.js";

		private void updateUIText()
		{
		}
		#region Member Variables
		// Checker variables.
		private bool hideUserDictionaryErrors = false;
		private UserDictionary userDictionary = null;
		/// <summary>
		/// Created lazily by CheckerEngine. The same instance is configured in RequestValues and
		/// used by GetBadWords later in the same request.
		/// </summary>
		private ICheckerEngine spellChecker = null;
		private UltraLicense license;
		private SpellOptions spellOptions = null;
		/// <summary>
		/// Raw backing value; the Text getter may HTML-convert it, so RequestValues reads and
		/// writes this field directly while decoding.
		/// </summary>
		private string text = null;
		/// <summary>
		/// Filled by GetBadWords during Render; the renderer reads it to build the client-side
		/// creation script.
		/// </summary>
		private ArrayList badWords = null;
		private string textComponentId = null;
		private string webSpellCheckerId = "";
		/// <summary>
		/// Set from the posted form in RequestValues and reset to an empty string when the form has
		/// no entry. ResolveShowAddButton tests it to decide whether the add button appears by
		/// default.
		/// </summary>
		private string userDictionaryFile = null;

		// Child controls.
		internal HtmlButton _ignoreAllButton = new HtmlButton();
		internal HtmlButton _ignoreButton = new HtmlButton();
		internal HtmlButton _changeButton = new HtmlButton();
		internal HtmlButton _changeAllButton = new HtmlButton();
		internal HtmlButton _finishButton = new HtmlButton();
		internal HtmlButton _addButton = new HtmlButton();
		internal HtmlGenericControl _changeToLabel = new HtmlGenericControl("span");
		internal HtmlGenericControl _suggestionsLabel = new HtmlGenericControl("span");
		internal HtmlInputText _changeToBox = new HtmlInputText();
		internal HtmlSelect _suggestionsBox = new HtmlSelect();
		internal HtmlGenericControl _documentTextPanel = new HtmlGenericControl("div");
		internal HtmlGenericControl _wrapperDiv = new HtmlGenericControl("div");

		// Child control IDs.
		internal string addButtonId = "addButton";
		internal string ignoreButtonId = "ignoreButton";
		internal string ignoreAllButtonId = "ignoreAllButton";
		internal string changeButtonId = "changeButton";
		internal string changeAllButtonId = "changeAllButton";
		internal string finishButtonId = "finishButton";
		internal string changeToLabelId = "changeToLabel";
		internal string suggestionsLabelId = "suggestionsLabel";
		internal string changeToBoxId = "changeToBox";
		internal string documentTextPanelId = "documentTextPanel";
		internal string suggestionsBoxId = "suggestions";
		internal string wrapperId = "wrapper";

		// Propeties Default Values.
		private string _finishedText = SR.GetString( "WebSpellCheckerDialog_SpellCheckComplete" );
		private string _noErrorsText = SR.GetString( "WebSpellCheckerDialog_NoErrors" );
		private string _noSuggestionsText = SR.GetString("WebSpellCheckerDialog_NoSuggestions");

		private ShowButton showAddButton;

		// Hashtable of sub-objects.
		private Hashtable subObjects;

		private WebSpellCheckerDialogRenderer renderer = null;

		/// <summary>
		/// Once true, the styleRepo property returns null and ignores new values until code sets
		/// this flag back to false, as OnInit (design mode) and SetRepositoryMembership do.
		/// </summary>
		private bool styleRepoReleased = false;
		private Infragistics.WebUI.Shared.StyleRepository styleRepoRef;

		#region CSSParser interface members
		internal CSSParser cssParserObj;
		private ParsedStyleCollection parsedStyles = null;
		#endregion CSSParser interface members

		#endregion Member Variables

		#region Constructors

		/// <summary>
		/// Sets localized captions and IDs on the default child controls and a 360 by 400 default
		/// size. The suggestions list is single-select, showing six rows. The license is validated
		/// here, so construction fails if the license check throws.
		/// </summary>
		public WebSpellCheckerDialog()
		{
			_changeToLabel.InnerHtml = SR.GetString( "WebSpellCheckerDialog_ChangeToLabel" );
			_suggestionsLabel.InnerHtml = SR.GetString( "WebSpellCheckerDialog_SuggestionsLabel" );
			_addButton.InnerHtml = SR.GetString( "WebSpellCheckerDialog_AddButton" );
			_ignoreButton.InnerHtml = SR.GetString( "WebSpellCheckerDialog_IgnoreButton" );
			_ignoreAllButton.InnerHtml = SR.GetString( "WebSpellCheckerDialog_IgnoreAllButton" );
			_changeButton.InnerHtml = SR.GetString( "WebSpellCheckerDialog_ChangeButton" );
			_changeAllButton.InnerHtml = SR.GetString( "WebSpellCheckerDialog_ChangeAllButton" );
			_finishButton.InnerHtml = SR.GetString( "WebSpellCheckerDialog_FinishButton" );
			
			_suggestionsBox.Multiple = false;
			_suggestionsBox.Size = 6;
			
			// Namings
			_addButton.ID = addButtonId;
			_ignoreButton.ID = ignoreButtonId;
			_ignoreAllButton.ID = ignoreAllButtonId;
			_changeButton.ID = changeButtonId;
			_changeAllButton.ID = changeAllButtonId;
			_finishButton.ID = finishButtonId;
			_changeToLabel.ID = changeToLabelId;
			_suggestionsLabel.ID = suggestionsLabelId;
			_changeToBox.ID = changeToBoxId;
			_documentTextPanel.ID = documentTextPanelId;
			_suggestionsBox.ID = suggestionsBoxId;
			_wrapperDiv.ID = wrapperId;

			// Default  style sizes
			this.Width = 360;
			this.Height = 400;

			license = LicenseManager.Validate(typeof( WebSpellCheckerDialog ), this) as UltraLicense;
		}

		#endregion Constructors

		#region License
		/// <summary>
		/// Exposes the license obtained in the constructor; Dispose disposes it and sets it to
		/// null.
		/// </summary>
		UltraLicense IUltraLicensedComponent.License { get { return this.license; } }

		#endregion License

		#region Properties

		/// <summary>
		/// Created on first access so RequestValues can always write posted options into it.
		/// </summary>
		internal SpellOptions SpellOptions
		{
			get
			{
				if ( this.spellOptions == null )
				{
					this.spellOptions = new SpellOptions();
				}
				return this.spellOptions;
			}
		}


		#region "Support for text provider"
		// this property includes the HTML encoding of the text to be checked
		// if requested
		internal string Text
		{
			// A null backing value is replaced with the literal "NULL" and stored. When AllowXML
			// is on, entities are converted on every read, so the stored text stays unconverted.
			get
			{
				if ( this.text == null )
				{
					this.text = "NULL";
				}

				if (SpellOptions.AllowXML)
				{
					return SpellChecker.convertHtmlEntities(this.text);
				}
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}

		#endregion //"Support for text provider"

		internal ArrayList BadWords
		{
			// Never returns null; an empty list is created on first read. GetBadWords appends to
			// this list without clearing it first.
			get
			{
				if (badWords == null) 
				{
					badWords = new ArrayList();
				}
				
				return badWords;
			}
			set
			{
				badWords = value;
			}
		}

		internal string WebSpellCheckerId
		{
			get
			{
				return webSpellCheckerId;
			}
			set
			{
				webSpellCheckerId = value;
			}
		}
		internal string TextComponentId
		{
			get
			{
				return textComponentId;
			}
			set
			{
				textComponentId = value;
			}
		}

		internal UserDictionary UserDictionary
		{
			get
			{
				return this.userDictionary;
			}
			set
			{
				this.userDictionary = value;
			}
		}

		internal String UserDictionaryFile
		{
			get
			{
				return this.userDictionaryFile;
			}
			set
			{
				this.userDictionaryFile = value;
			}
		}
		/// <summary>
		/// Gets/Sets the directory containing client-side JavaScript files
		/// </summary>
		[
		LocalizedDescription("LD_WebSpellChecker_P_JavaScriptFileDirectory"),
		LocalizedCategory("LC_DirectoriesAndFiles"),	
		DefaultValue(null)
		]
		public string JavaScriptDirectory
		{
			// Stored in view state under "js"; null or empty means the scripts are served from
			// embedded resources.
			get
			{
				object o = this.ViewState["js"];

				if( o == null )
					return null;
                
				return (string)o;
			}
			set
			{
				this.ViewState["js"] = value;
			}
		}

		[
		LocalizedCategory("LC_Behavior"),
		LocalizedDescription("LD_WebSpellCheckerDialog_P_CheckerEngine"),	
		DefaultValue(null),
		Browsable( false ),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		internal ICheckerEngine CheckerEngine
		{
			// Falls back to a new SpellChecker when no engine has been assigned, so RequestValues
			// can always configure it.
			get
			{
				if (spellChecker == null) 
				{
					// default checker Engine is the "English" checker
					spellChecker = new SpellChecker();
				}
				return spellChecker;
			}
			set
			{
				spellChecker = value;
			}
		}

		[
		LocalizedCategory("LC_Appearance_Text"),
		LocalizedDescription("LD_WebSpellCheckerDialog_P_NoErrorsText"),	
		DefaultValue( "No Spelling Errors In Text."),
		PersistenceMode( PersistenceMode.Attribute ),
		NotifyParentProperty(true),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content)
		]
		public string NoErrorsText
		{
			get
			{
				return this._noErrorsText;
			}
			set
			{
				this._noErrorsText = value;
			}
		}

		[
		LocalizedCategory("LC_Appearance_Text"),
		LocalizedDescription("LD_WebSpellCheckerDialog_P_FinishedText"),	
		DefaultValue("The Spelling Check Is Complete."),
		PersistenceMode( PersistenceMode.Attribute ),
		NotifyParentProperty(true),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content)
		]
		public string FinishedText
		{
			get
			{
				return this._finishedText;
			}
			set
			{
				this._finishedText  = value;
			}
		}


		[
		LocalizedCategory("LC_Appearance_Text"),
		LocalizedDescription("LD_WebSpellCheckerDialog_P_NoSuggestionsText"),	
		DefaultValue( "No Suggestions."),
		PersistenceMode( PersistenceMode.Attribute ),
		NotifyParentProperty(true),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content)
		]
		public string NoSuggestionsText
		{
			get
			{
				return this._noSuggestionsText;
			}
			set
			{
				this._noSuggestionsText = value;
			}
		}
		
		
		

		#endregion Properties

		#region Default styles
		[
		LocalizedCategory("LC_Appearance"),
		LocalizedDescription("LD_WebSpellCheckerDialog_P_ShowAddButton"),	
		DefaultValue( ShowButton.NotSet )
		]
		public ShowButton ShowAddButton
		{
			get
			{
				// NotSet defers the decision to ResolveShowAddButton, which shows the button in
				// design mode or when a user dictionary file was posted.
				return this.showAddButton;
			}
			set
			{
				this.showAddButton = value;
			}
		}

		
		private const string	BadWordStyleId	 = "BadWordStyle";
		[
		NotifyParentProperty(true),
		LocalizedCategory("LC_Appearance"),
		LocalizedDescription("LD_WebSpellCheckerDialog_P_BadWordStyle"),	
		PersistenceMode( PersistenceMode.InnerProperty ),
		TypeConverter( typeof( ExpandableObjectConverter ) )
		]
		public Style BadWordStyle
		{
			// Created on first read with a default class name from InitializeStyle. If view state
			// is already being tracked, tracking starts immediately so later changes to the style
			// are persisted.
			get
			{
				if (null == this.subObjects)
					this.subObjects = new Hashtable();

				Style style = (Style)this.subObjects[ BadWordStyleId ];

				if ( style == null )
				{
					style = new Style();
					this.InitializeStyle( BadWordStyleId, style );
					this.subObjects[ BadWordStyleId ] = style;

					if ( this.IsTrackingViewState )
						((IStateManager)style).TrackViewState();
				}

				return style;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetBadWordStyle()
		{
			// Only resets a style that has already been created, so calling this never forces
			// creation of the style object.
			Style style = this.subObjects == null ? null : this.subObjects[BadWordStyleId] as Style;
			if(style!=null)
			{
				style.Reset();
				base.UpdateDesigner(BadWordStyleId);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		protected bool ShouldSerializeBadWordStyle()
		{
			// Reports false when the style was never created, so an untouched style is not written
			// to markup.
			Style style = this.subObjects == null ? null : (Style)this.subObjects[ BadWordStyleId ];

			if ( style == null )
				return false;

			return Style.HasData(style);
		}
		#endregion Default styles

		

		#region Unused properties

		
		/// <summary>
		/// The overrides in this region only forward to the base class; their attributes hide them
		/// from the property grid and IntelliSense.
		/// </summary>
		[
		Browsable( false ),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override string ImageDirectory
		{
			get
			{
				return base.ImageDirectory;
			}
			set
			{
				base.ImageDirectory = value;
			}
		}

		[
		Browsable( false ),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override string AccessKey
		{
			get
			{
				return base.AccessKey;
			}
			set
			{
				base.AccessKey = value;
			}
		}
		
		
		[
		Browsable( false ),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override string ToolTip
		{
			get
			{
				return base.ToolTip;
			}
			set
			{
				base.ToolTip = value;
			}
		}

		[
		Browsable( false ),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override short TabIndex 
		{ 
			get 
			{ 
				return base.TabIndex; 
			} 
			set 
			{ 
				base.TabIndex = value; 
			}
		}


		[
		Browsable( false ),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
			}
		}

		[
		Browsable( false ),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override BrowserTarget BrowserTarget
		{
			get
			{
				return base.BrowserTarget;
			}
			set
			{
				base.BrowserTarget = value;
			}
		}


		[
		Browsable( false ),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public override string CssClass
		{
			get
			{
				return base.CssClass;
			}
			set
			{
				base.CssClass = value;
			}
		}

		#endregion Unused properties

		#region Private methods: Rendering

		/// <summary>
		/// Lazily creates the renderer bound to this control; OnPreRender, Render and
		/// GetStyleString all call it, so the order of those calls does not matter.
		/// </summary>
		protected void EnsureRenderer() 
		{
		

			if (renderer == null) 
			{
				renderer = new WebSpellCheckerDialogRenderer(this);
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Registers the style sheet first, so the CSS link or inline block is in place before
			// styles are handed to the renderer.
			this.RegisterStyleSheet();

			this.EnsureRenderer();

			// Must run before the repository is released below, because Styles returns null once
			// styleRepo has been set to null.
			this.renderer.InitializeStyles( this.Styles );

			if (this.styleRepo != null)
			{
				// Leaves the repository after the renderer has its styles. Setting styleRepo to
				// null marks it released, so later reads of Styles return null.
				this.styleRepo.UnregisterControl( this, true ); 
				this.styleRepo = null;
			}

			// The returned script markup is not used here; only the registration done inside the
			// call matters.
			this.RegisterClientScript();
			this.EnsureRenderer();
		}

		internal string RegisterStyleSheet()
		{
			// Note: in this method, we were doing some checks with the parent.
			// We don't do them anymore in order to allow control to change the style sheet at runtime,
			// before rendering the control.

			// Get the CSS URI (relative to this assembly or an absolute URL)
			string stylesheetRef = this.StyleSheetDirectory + @"/" + this.StyleSheetFileName;

			if (stylesheetRef != null && stylesheetRef.Length == 1)
				stylesheetRef = "";

			bool useDefaultCSS = false;
			
			if (stylesheetRef == null || stylesheetRef.Length == 0)
			{
				useDefaultCSS = true;

				// For the default sheet this web resource URL only keeps the reference non-empty;
				// further down the sheet is inlined rather than linked.
				stylesheetRef = Util.ClientScript.GetWebResourceUrl( this.Page, this.GetType(), "Infragistics.WebUI.WebSpellChecker.ResCss.ig_spellcheckerdialog.css" );
			}

			//Note: if a singleton is hit, this directory should be appended with
			//type information so identically named CSS files can be used for
			//the same control on the same page; something like "res_cs/obj_0067",
			//for example
			Page page = this.Page;

			if (stylesheetRef != null && stylesheetRef.Length > 0) 
			{
				//this allows us to use the result in ClientScriptBlocks, which
				//only take absolute URL references
				string[] parts = stylesheetRef.Split(new char[]{ '/' });
				if(parts.Length == 0)
					parts = stylesheetRef.Split(new char[]{ '\\' });
				string cssFileNameOnly = parts[parts.Length-1];
				string cssDir = stylesheetRef.Replace(cssFileNameOnly, "");
				stylesheetRef = Util.ClientScript.ResolveCSSDirectory(cssDir, this) + cssFileNameOnly;
			} 

			//Really should only render using page if we have a good URL, otherwise
			//the user likely doesn't want the dynamic style sheet and the user
			//intends to manually link to a CSS file, which will then be
			//responsible for its own perfomance
			if (stylesheetRef != null && stylesheetRef.Length > 0) 
			{
				// The embedded sheet holds image placeholders that must be swapped for web
				// resource URLs, so it is read from the assembly and emitted as an inline style
				// block instead of a link.
				if (useDefaultCSS)
				{
					Stream s = this.GetType().Assembly.GetManifestResourceStream("Infragistics.WebUI.WebSpellChecker.ResCss.ig_spellcheckerdialog.css");
					StreamReader sr = new StreamReader(s);
					string strTextOfFile = sr.ReadToEnd();
					sr.Close();

					strTextOfFile = strTextOfFile.Replace("WRAPPER_CSS_URL",  Util.ClientScript.GetWebResourceUrl( this.Page, this.GetType(), "Infragistics.WebUI.WebSpellChecker.Images.page_bg.jpg" ));
					strTextOfFile = strTextOfFile.Replace("BUTTON_CSS_URL",  Util.ClientScript.GetWebResourceUrl( this.Page, this.GetType(), "Infragistics.WebUI.WebSpellChecker.Images.button_bg.jpg" ));
					strTextOfFile = strTextOfFile.Replace("BUTTON_HOVER_CSS_URL",  Util.ClientScript.GetWebResourceUrl( this.Page, this.GetType(), "Infragistics.WebUI.WebSpellChecker.Images.button_hover.jpg" ));
		
		
					
					// The fixed key registers the inline style block once per page even when
					// several dialogs are present.
					this.Page.RegisterClientScriptBlock("WebSpellCheckerDialog_CSS_LINK", "<style type='text/css'>" + strTextOfFile + "</style>");
				}
				else
				{
					// A custom sheet becomes a link tag. It is added to the style repository when
					// one is attached, otherwise registered on the page under the control's type
					// name.
					stylesheetRef = string.Format("<link href='{0}' type='text/css' rel='stylesheet' />", stylesheetRef);

					// If hookup happens with a StyleRepository instance, complete the hookup;
					// otherwise, write the CSS link directly
					if (this.styleRepoRef != null)
					{
						this.styleRepoRef.AddInclusion(stylesheetRef);
					}
					else
					{
						page.ClientScript.RegisterClientScriptInclude(this.GetType().Name, stylesheetRef);
					}
				}
			}
			return stylesheetRef;
		}

		/// <summary>
		/// Builds two script tags, the shared common script first and the dialog script second. A
		/// non-empty JavaScriptDirectory supplies file paths; otherwise the paths stay empty and
		/// the helpers fall back to embedded resources.
		/// </summary>
		internal string RegisterClientScript()
		{

			// Register the Infrastructure and Menu scripts
			//
			string resTypes = JS_ResourcePath;

			StringBuilder sb = new StringBuilder( );
			sb.Append( "<script src='" );
			String scriptPath = "";
			if( this.JavaScriptDirectory != null && this.JavaScriptDirectory.Length > 0 )
				scriptPath = this.JavaScriptDirectory + JS_CommonFileName;
			sb.Append( Util.ClientScript.RegisterCommonScriptResource( this, this.Page, scriptPath ) );
			
			sb.Append( "' type='text/javascript'></script> <script src='" );
			
			scriptPath = "";
			if( this.JavaScriptDirectory != null && this.JavaScriptDirectory.Length > 0 )
				scriptPath = this.JavaScriptDirectory + JS_FileName;
			
			sb.Append( Util.ClientScript.ResolveAndRegisterClientScriptInclude( "", resTypes, scriptPath, JS_FileName, this, this.GetType().Name, typeof(WebSpellCheckerDialog) ) );
			sb.Append( "' type='text/javascript'></script>" );

			return sb.ToString();
		}

		protected override void Render( HtmlTextWriter writer)
		{
			// Children must exist before rendering; in a normal request this has already happened
			// and RequestValues has already configured the engine.
			this.EnsureChildControls();

			if (!IsDesignMode) 
			{
				NotifyStyleRepositoryOfRender();

				EnsureRenderer();
				// Runs the spell check now, after RequestValues configured the engine, so the
				// renderer's creation script can include the bad words.
				GetBadWords();

				if (this.Template != null || !IsDesignMode)
					EnsureControlsExist();

				base.Render(writer);
				// The client-side creation script is written after the child controls' HTML, so
				// the elements it refers to already exist.
				writer.Write(renderer.RenderControlCreateString("WebSpellCheckerDialog"));
			} 
			else 
			{
				// In design mode this reduces to a template check, so the default layout built in
				// CreateChildControls is rendered unchanged.
				if (this.Template != null || !IsDesignMode)
					EnsureControlsExist();

				base.Render(writer);
			}
		}

		/// <summary>
		/// Applies the fixed class names the default style sheet targets, such as igspell_button
		/// plus a per-button class.
		/// </summary>
		private void EnsureClassNames(){
			_wrapperDiv.Attributes.Add("class", "igspell_Wrapper");
			_addButton.Attributes.Add("class", "igspell_button igspell_addButton");
			_changeButton.Attributes.Add("class", "igspell_button igspell_changeButton");
			_changeAllButton.Attributes.Add("class", "igspell_button igspell_changeAllButton");
			_ignoreButton.Attributes.Add("class", "igspell_button igspell_ignoreButton");
			_ignoreAllButton.Attributes.Add("class", "igspell_button igspell_ignoreAllButton");
			_finishButton.Attributes.Add("class", "igspell_button igspell_finishButton");
			_suggestionsBox.Attributes.Add("class", "igspell_suggestions");
			_suggestionsLabel.Attributes.Add("class", "igspell_label igspell_suggestionsLabel");
			_changeToLabel.Attributes.Add("class", "igspell_label igspell_changeToLabel");
			_changeToBox.Attributes.Add("class", "igspell_changeToBox");
			_documentTextPanel.Attributes.Add("class", "igspell_documentTextPanel");
		}

		// if the '...' hasn't been customilized
		private void CreateDefaultStructure(){ 
			_wrapperDiv.Controls.Add(this._documentTextPanel);
			_wrapperDiv.Controls.Add(this._changeToLabel);
			_wrapperDiv.Controls.Add(this._changeToBox);
			_wrapperDiv.Controls.Add(this._suggestionsBox);
			_wrapperDiv.Controls.Add(this._suggestionsLabel);
			_wrapperDiv.Controls.Add(this._ignoreButton);
			_wrapperDiv.Controls.Add(this._ignoreAllButton);
			_wrapperDiv.Controls.Add(this._addButton);
			// Applies the add button's visibility right after it is placed, because
			// ResolveShowAddButton also rebinds the _addButton field.
			ResolveShowAddButton(_addButton);
			_wrapperDiv.Controls.Add(this._changeButton);
			_wrapperDiv.Controls.Add(this._changeAllButton);
			_wrapperDiv.Controls.Add(this._finishButton);

			this.Controls.Add(_wrapperDiv);
			// Class names are applied last, after every child is in place.
			EnsureClassNames();
		}

		private void EnsureControlsExist() {
			// this method will be used only if the '...' has been customized
			this.EnsureClassNames();
			System.Web.UI.Control foundControl = null;

            // A template wrapper is found by its standard ID or by "Div1"; if neither exists, the
            // default wrapper is added to this control.
            if ((foundControl = this.FindControl(wrapperId)) == null){
                if ((foundControl = this.FindControl("Div1")) == null)
					this.Controls.Add(_wrapperDiv);
				else
					_wrapperDiv = (HtmlGenericControl)foundControl;
			}else
				_wrapperDiv = (HtmlGenericControl)foundControl;

			// For each required control, a template control with the same ID replaces the default
			// field. A missing one is added directly to this control, not to the wrapper, so it
			// renders after the template content.
			if ((foundControl = this.FindControl(changeAllButtonId)) == null)
				this.Controls.Add(_changeAllButton);
			else 
				_changeAllButton = (HtmlButton)foundControl;

			if ((foundControl = this.FindControl(changeButtonId)) == null)
				this.Controls.Add(_changeButton);
			else 
				_changeButton = (HtmlButton)foundControl;

			if ((foundControl = this.FindControl(changeToBoxId)) == null)
				this.Controls.Add(_changeToBox);
			else 
				_changeToBox = (HtmlInputText)foundControl;

			if ((foundControl = this.FindControl(documentTextPanelId)) == null)
				this.Controls.Add(_documentTextPanel);
			else 
				_documentTextPanel = (HtmlGenericControl)foundControl;

			if ((foundControl = this.FindControl(ignoreButtonId)) == null)
				this.Controls.Add(_ignoreButton);
			else 
				_ignoreButton = (HtmlButton)foundControl;

			if ((foundControl = this.FindControl(ignoreAllButtonId)) == null)
				this.Controls.Add(_ignoreAllButton);
			else
				_ignoreAllButton = (HtmlButton)foundControl;

			if ((foundControl = this.FindControl(suggestionsBoxId)) == null)
				this.Controls.Add(_suggestionsBox);
			else 
				_suggestionsBox = (HtmlSelect)foundControl;

			if ((foundControl = this.FindControl(finishButtonId)) == null)
				this.Controls.Add(_finishButton);
			else 
				_finishButton = (HtmlButton)foundControl;
 			
			// default
			if ((foundControl = this.FindControl(changeToLabelId)) != null)
				_changeToLabel = (HtmlGenericControl)foundControl;

			if ((foundControl = this.FindControl(suggestionsLabelId)) != null)
				_suggestionsLabel = (HtmlGenericControl)foundControl;

			// A template add button always stays in the tree and only has its visibility adjusted.
			// A missing one is added only when the button should be shown.
			if ((foundControl = this.FindControl(addButtonId)) != null) 
				ResolveShowAddButton((HtmlButton)foundControl);
			else if(ResolveShowAddButton())
				this.Controls.Add(_addButton);
			EnsureClassNames();
		}

		/// <summary>
		/// Rebinds _addButton to the given control, then applies the resolved visibility. Hidden
		/// sets visibility:hidden and keeps the layout space. None sets display:none. Any other
		/// hidden case sets both.
		/// </summary>
		internal void ResolveShowAddButton(HtmlButton c){
			this._addButton = c;
			if(! ResolveShowAddButton()){
				if(ShowAddButton == ShowButton.Hidden)
					c.Style.Add("visibility", "hidden");
				else if(ShowAddButton == ShowButton.None)
					c.Style.Add("display", "none");
				else{
					c.Style.Add("display", "none");
					c.Style.Add("visibility", "hidden");
				}
				return;
			}
			// Clearing both properties undoes any earlier hiding, so a button shown after being
			// hidden renders normally.
			c.Style.Add("visibility", "");
			c.Style.Add("display", "");
		}

		/// <summary>
		/// Resolves ShowAddButton to a yes or no. None or Hidden gives false and Visible gives
		/// true. Otherwise the button shows in design mode or when UserDictionaryFile is non-empty,
		/// which happens after RequestValues reads a posted file name.
		/// </summary>
		internal bool ResolveShowAddButton(){
			if( ShowAddButton == ShowButton.None || ShowAddButton == ShowButton.Hidden) 
				return false;
			if( ShowAddButton == ShowButton.Visible) 
				return true;
			if(IsDesignMode || (userDictionaryFile != null && userDictionaryFile.Length > 0)) 
				return true;
			return false;
		}

		protected override void CreateChildControls() {
			if (!IsDesignMode) 
			{
				// Posted values are read before the children are built, so user dictionary state
				// is known when the add button visibility is resolved below.
				RequestValues(); 
			}

			if( this.Template == null)
			{
				// Without a template any existing children are cleared, so repeated calls do not
				// add a second default layout.
				if(Controls.Count > 0)
					Controls.Clear();
				CreateDefaultStructure();
			}else
				EnsureControlsExist();

			base.CreateChildControls();
		}

		#endregion Private methods: Rendering

		#region Checker Engine
		/// <summary>
		/// Copies posted form fields into SpellOptions and pushes them to the checker engine. A
		/// missing field keeps the current SpellOptions value, but the engine is still given that
		/// value. Boolean fields count as true only for "true" in any letter case; "1" or "yes"
		/// give false.
		/// </summary>
		private void RequestValues() 
		{
			if (Page.Request.Form.Get("SuggestionsMethod") != null)
			{
				// The suggestion method name is parsed ignoring case; an unknown name makes
				// Enum.Parse throw ArgumentException.
				SpellOptions.SuggestionsMethod = (SuggestionsMethod)Enum.Parse( typeof(SuggestionsMethod), Page.Request.Form.Get("SuggestionsMethod"),true);
			}
			CheckerEngine.SetSuggestionsMethod(this.SpellOptions.SuggestionsMethod);

			if (Page.Request.Form.Get("AllowCapitalizedWords") != null)
			{
				SpellOptions.PerformanceOptions.AllowCapitalizedWords = Page.Request.Form.Get("AllowCapitalizedWords").ToLower().Equals("true");
			}
			// Each option is pushed to the engine right after it is read, whether or not the form
			// supplied it.
			CheckerEngine.SetAllowCapitalizedWords(SpellOptions.PerformanceOptions.AllowCapitalizedWords);

			if (Page.Request.Form.Get("AllowXML") != null)
			{
				SpellOptions.AllowXML = Page.Request.Form.Get("AllowXML").ToLower().Equals("true");
			}
			// CheckerEngine property just sets the wanted property
			// It does not ensure that the text is pre-xmled before it is  send to the checker
			CheckerEngine.AllowXML = SpellOptions.AllowXML;
	

			if (Page.Request.Form.Get("CheckHyphenatedText") != null)
			{
				SpellOptions.CheckHyphenatedText = Page.Request.Form.Get("CheckHyphenatedText").ToLower().Equals("true");
			}
			CheckerEngine.CheckHyphenatedText = SpellOptions.CheckHyphenatedText;

			if (Page.Request.Form.Get("LanguageParser") != null && !Page.Request.Form.Get("LanguageParser").Equals("") )
			{
				// Unlike the suggestion method, the language name is parsed case-sensitively, and
				// an empty value keeps the current language.
				SpellOptions.LanguageParser = (LanguageType)Enum.Parse(LanguageType.English.GetType(), Page.Request.Form.Get("LanguageParser"));
			}
			CheckerEngine.LanguageParser = SpellOptions.LanguageParser;
				
			if (Page.Request.Form.Get("ConsiderationRange") != null)
			{
				// int.Parse throws FormatException for a non-numeric value, so a malformed field
				// fails the request.
				SpellOptions.PerformanceOptions.ConsiderationRange = int.Parse(Page.Request.Form.Get("ConsiderationRange"));
			}
			
			// Only a range above 1 is passed to the engine; 0 or 1 leaves the engine's own setting
			// unchanged.
			if ( SpellOptions.PerformanceOptions.ConsiderationRange > 1)
				CheckerEngine.SetConsiderationRange(SpellOptions.PerformanceOptions.ConsiderationRange);

			if (Page.Request.Form.Get("SeparateHyphenWords") != null)
			{
				SpellOptions.SeparateHyphenWords = Page.Request.Form.Get("SeparateHyphenWords").ToLower().Equals("true");
			}
			CheckerEngine.SetSeparateHyphenWords(SpellOptions.SeparateHyphenWords);
				
			if (Page.Request.Form.Get("SuggestSplitWords") != null)
			{
				SpellOptions.PerformanceOptions.SuggestSplitWords = Page.Request.Form.Get("SuggestSplitWords").ToLower().Equals("true");
			}
			CheckerEngine.SuggestSplitWords = SpellOptions.PerformanceOptions.SuggestSplitWords;

			if (Page.Request.Form.Get("CheckCompoundWords") != null)
			{
				SpellOptions.PerformanceOptions.CheckCompoundWords = Page.Request.Form.Get("CheckCompoundWords").ToLower().Equals("true");
			}
			CheckerEngine.CheckCompoundWords = SpellOptions.PerformanceOptions.CheckCompoundWords;

			if (Page.Request.Form.Get("AllowWordsWithDigits") != null)
			{
				SpellOptions.AllowWordsWithDigits = Page.Request.Form.Get("AllowWordsWithDigits").ToLower().Equals("true");
			}
			CheckerEngine.AllowWordsWithDigits = SpellOptions.AllowWordsWithDigits;

			if (Page.Request.Form.Get("AllowMixedCase") != null)
			{
				SpellOptions.AllowMixedCase = Page.Request.Form.Get("AllowMixedCase").ToLower().Equals("true");
			}
			CheckerEngine.AllowMixedCase = SpellOptions.AllowMixedCase;
			
			if (Page.Request.Form.Get("AllowCaseInsensitiveSuggestions") != null)
			{
				SpellOptions.AllowCaseInsensitiveSuggestions = Page.Request.Form.Get("AllowCaseInsensitiveSuggestions").ToLower().Equals("true");
			}
			CheckerEngine.AllowCaseInsensitiveSuggestions = SpellOptions.AllowCaseInsensitiveSuggestions;
			
			if (Page.Request.Form.Get("IncludeUserDictionaryInSuggestions") != null)
			{
				SpellOptions.IncludeUserDictionaryInSuggestions = Page.Request.Form.Get("IncludeUserDictionaryInSuggestions").ToLower().Equals("true");
			}
			CheckerEngine.SetIncludeUserDictionaryInSuggestions(SpellOptions.IncludeUserDictionaryInSuggestions);
				
			if (Page.Request.Form.Get("SplitWordThreshold") != null)
			{
				SpellOptions.PerformanceOptions.SplitWordThreshold = int.Parse(Page.Request.Form.Get("SplitWordThreshold"));
			}
			CheckerEngine.SplitWordThreshold = SpellOptions.PerformanceOptions.SplitWordThreshold;
			

			// text from text box which to check
			// HttpUtility.UrlDecode decodes unsafe and escaped unsf chars ( #,%...)
			Text = (Page.Request.Form.Get("textToCheck") ) ;

			// Before this call, the web page escape() function was used to escape the chars such as # = &...
			Text = HttpUtility.UrlDecode(this.text ?? "NULL", Encoding.Default).Trim();

			// decoding or choosing this encoding causes an issue if it appears 2 times in the html.
			// In this case "+" is appears three this in the string. The encoding decodes the second 
			// plus and appends to the second ( instead of % in html ). So restore it.
			Text = this.text.Replace("%252B", "%2B");

			// A null field becomes an empty string below, so the Equals call that follows never
			// sees null.
			UserDictionaryFile = Page.Request.Form.Get("UserDictionaryFile");

			if (UserDictionaryFile == null)
			{
				this.userDictionaryFile = "";
			}

			//client can fill user dictionary too
			if (!UserDictionaryFile.Equals(""))
			{
				CheckerEngine.SetUserDictionary(UserDictionaryFile);
			}
			//server side user dictionary
			if (this.UserDictionary != null && this.UserDictionary.IsValid())
			{
				CheckerEngine.SetUserDictionary(this.UserDictionary);
			}

			// An empty or missing value keeps the existing id, which starts as an empty string.
			if (Page.Request.Form.Get("WebSpellCheckerId") != null && !Page.Request.Form.Get("WebSpellCheckerId").Equals("") )
			{
				webSpellCheckerId = Page.Request.Form.Get("WebSpellCheckerId");
			}

			// this is used to find out javascript name of webSpellChecker.
			TextComponentId = Page.Request.Form.Get("TextComponentId");
				
				
			// client can use Dictionary ddl in Default.aspx but not save it in user dictionary
			// if new value is choosen in this ddl.
			// below assigns selected dict ( from dict ddl or initial dictFile in default.aspx )to default checkerEngine
			// to check from this dict. But since no dictFile is chosen to user dict from default.aspx the selected spell words are gone.
			String dictionary = Page.Request.Form.Get("Dictionary");
			// When no Dictionary field is posted, the user dictionary file name is cleared and the
			// method ends. The engine keeps any dictionary set above, but with ShowAddButton at
			// NotSet the add button is then hidden outside design mode.
			if (dictionary == null)
			{
				this.userDictionaryFile = "";
				return;
			}
			if (!dictionary.Equals("") )
			{
				// A non-empty dictionary name replaces the engine's main dictionary file.
				CheckerEngine.DictFile = new DictFile(dictionary);
			}
		}
		#endregion Checker Engine

		/// <summary>
		/// Checks Text once, then pulls bad words one at a time until the engine returns null.
		/// Suggestions are requested right after each word is returned, so they belong to that
		/// word.
		/// </summary>
		private void GetBadWords() 
		{	
			CheckerEngine.Check(Text);
			BadWord bw = null;
			while ((bw = CheckerEngine.NextBadWord())!=null)
			{
				bw.Suggestions = CheckerEngine.FindSuggestions();
				BadWords.Add(bw);
			}
		}

        #region Work with Style Repository

        /// <summary>
        /// Reading after release gives null. Assigning null marks the repository released instead
        /// of clearing the reference, and while released any assignment is ignored.
        /// </summary>
        private StyleRepository styleRepo 
        {
            get
            {
                if (this.styleRepoReleased)
                    return null;

                return this.styleRepoRef;
            }
            set
            {
                if (this.styleRepoReleased)
                    return;

                if (null != value)
                    this.styleRepoRef = value;
                else
                    this.styleRepoReleased = true;

            }
        }




        /// <summary>
        /// Called from Render. When the repository was released earlier in the request, the stored
        /// reference is dropped for good so RegisterStyleSheet links CSS on the page instead.
        /// </summary>
        private void NotifyStyleRepositoryOfRender()
        {
            bool releaseStyleRepo = this.styleRepoReleased;

            this.styleRepoReleased = false;//notify repository call to register only - this could be one of many possible calls
            this.styleRepoReleased = releaseStyleRepo;

            if (releaseStyleRepo)
                this.styleRepoRef = null;//it was released, release it permanently
        }
        

        #endregion

        #region Hook up control to Style Repository

        override protected void OnInit(System.EventArgs e)
		{
			// In design mode the released flag is cleared so the repository can be created again
			// for each designer render.
			if (IsDesignMode)
			{
				this.styleRepoReleased = false;
			}

			// Joins the shared style repository before base initialization; OnPreRender leaves it
			// again after handing styles to the renderer.
			if ( this.styleRepo == null )
			    this.styleRepo = StyleRepository.Create();

			this.styleRepo.RegisterControl( this );
		    base.OnInit( e );
		}

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			// Nothing happens when the value is unchanged. Outside design mode, hiding the control
			// leaves the style repository and showing it rejoins, before the base value changes.
			set
			{
				// only change registration if changing value
				// which makes the control less visible
				// and is not a design time situation.
				//
				if ( this.Visible != value )
				{
					if ( !IsDesignMode )
						this.SetRepositoryMembership( value );
				
					// set underlying value
					//
					base.Visible = value;
				}
			}
		}

		protected override void LoadViewState( object savedState )
		{
			base.LoadViewState( savedState );

			// cache visibility so that we can adjust
			// styles to reflect <x>Visible state
			//
			bool visible = this.Visible;
			
			// in case we are not visible...
			// remove the styles from the style repository
			//
			if ( !visible )
				this.SetRepositoryMembership( visible );
		}

		/// <summary>
		/// Joining clears the released flag first, because the styleRepo setter ignores assignments
		/// while released. Leaving unregisters without saving style data and marks the repository
		/// released.
		/// </summary>
		private void SetRepositoryMembership( bool participateInRepository )
		{
			if ( participateInRepository )
			{
				// restore the styles in the style repository
				//
				this.styleRepoReleased = false;
				this.styleRepo = StyleRepository.Create();
				this.styleRepo.RegisterControl( this );
			}
			else
			{
				// remove the styles from the style repository
				//
				if ( this.styleRepo != null )
				{
					this.styleRepo.UnregisterControl( this, false /* don't resave style data */ );
					this.styleRepo = null;
				}
			}
		}

		// Implementation of Virtual Class method, returns the internal StyleRepository
		//
		internal StyleRepository Styles
		{
			get
			{
				return this.styleRepo;
			}
		}

		#endregion

		#region Style initialization method

		protected void InitializeStyle( string StylePropertyId, Style styleRef )
		{
			// Derives the default class by removing "Style" from the property ID, so
			// "BadWordStyle" gets "igspell_BadWord".
			base.SetInternalDefaultClassName( styleRef, "igspell_" + StylePropertyId.Replace( "Style", string.Empty ) );
			styleRef.SetDesignerOwner(this, StylePropertyId);
		}

		internal string GetInternalClass(Style style) 
		{ 
			return base.GetInternalClassName(style); 
		}
		internal string GetInternalClassDefault(Style style)
		{
			return base.GetInternalDefaultClassName(style);
		}

		#endregion Style Initialization method

		#region Parsing CSS Style Sheet (CSSParser)

		/// <summary>
		/// StyleSheetFile path to the CSS file that contains css styles to be applied to control.
		/// </summary>
		[
		 LocalizedCategory("LC_DirectoriesAndFiles"),
		 LocalizedDescription("LD_WebSpellCheckerDialog_P_StyleSheetFileName"),			
		 DefaultValue("")
	    ]
		public string StyleSheetFileName
		{
			get
			{  
				object o = this.ViewState["css"];				

				if( o == null )
					return "";
                				
				return (string)o; 
			}
			set 
			{ 
				// Changing the file name discards the parsed styles, so the new sheet is parsed
				// again.
				if( value != StyleSheetFileName )
					ParsedStyles =  null;
				this.ViewState["css"] = value; 
			}
		}
														   							 						    
		/// <summary>
		/// Should Serialize StyleSheetFileName
		/// </summary>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected virtual bool ShouldSerializeStyleSheetFileName()
		{
			// we are just checking against ""
			return 0 != string.Compare( this.StyleSheetFileName, "", true );
		}
		/// <summary>
		/// Clear StyleSheetFileName to null
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetStyleSheetFileName()
		{
			// Going through the property setter also discards the parsed styles when the name was
			// not already empty.
			this.StyleSheetFileName = "";
			base.UpdateDesigner("StyleSheetFileName");
		}
		/// <summary>
		/// StyleSheetFile directory path to the CSS file that contains css styles to be applied to control.
		/// </summary>
		[
		 LocalizedDescription("LD_WebSpellCheckerDialog_P_StyleSheetFileDirectory"),			
		 LocalizedCategory("LC_DirectoriesAndFiles"),
		 DefaultValue("")
	    ]
		public string StyleSheetDirectory
		{
			get
			{
				object o = this.ViewState["cssdir"];				

				if( o == null )
					return "";
                
				return (string)o; 
			}
			set 
			{ 
				// Changing the directory discards the parsed styles, just as changing the file
				// name does.
				if( value != StyleSheetDirectory )
					ParsedStyles = null;
				this.ViewState["cssdir"] = value; 
			}
		}

		/// <summary>
		/// Should Serialize StyleSheetDirectory
		/// </summary>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		protected virtual bool ShouldSerializeStyleSheetDirectory()
		{
			// we are just checking against ""
			return 0 != string.Compare( this.StyleSheetDirectory, "", true );
		}
		/// <summary>
		/// Clear StyleSheetDirectory to null
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetStyleSheetDirectory()
		{
			this.StyleSheetDirectory = "";
			base.UpdateDesigner("StyleSheetDirectory");
		}		
 
        #region CSSParser interface members

		/// <summary>
		/// ParsedStyles collection
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
        public ParsedStyleCollection ParsedStyles
		{
			get
			{
				return parsedStyles;
			}

			set
			{
				parsedStyles = value;
			}
		}
		/// <summary>
		/// Creates the parser once on first use and reuses it afterwards.
		/// </summary>
		private void InitializeCssParserObj()
		{
			if (cssParserObj == null)
			{
				cssParserObj = new CSSParser();
			}
		}

		/// <summary>
		/// Checks for CSS StyleSheet(.css) file
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void CheckForCssStyleSheet()
		{
			InitializeCssParserObj();
			try
			{
				// Optional: Call CheckForCssStyleSheet in overridden OnPreRender() if not every render can call IProvidesStyleSheet method
				cssParserObj.CheckForCssStyleSheet(this, this.Site, false);
			}
			catch (CSSParser.CannotParseCssException)
			{
				// Propogation of CannotParseCssException may not be desired by Control Author
				// So catch it, it will be reported in design-time designer already.
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		protected virtual string GetResourceCss(string cssStyleSheetName) 
		{
			// High Level Overview: 
			// Load the embedded default style sheet if one wasn't specified manually
			if ( cssStyleSheetName.Length > 1 && !"Infragistics.WebUI.WebSpellChecker.ResCss.ig_spellcheckerdialog.css".Equals(cssStyleSheetName) )
			{
				return null;
			}
			return "Infragistics.WebUI.WebSpellChecker.ResCss.ig_spellcheckerdialog.css";
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string GetResourceCssInternal( string cssStyleSheetName)
		{
			// Public wrapper that lets outside code reach the protected virtual lookup, including
			// any override.
			return GetResourceCss(cssStyleSheetName);
		}

        #endregion CSSParser interface members

		// Renderer is protected and not seen in VB intellisense
		[
		EditorBrowsable( EditorBrowsableState.Never )
		]
		public string GetStyleString( Style style )
		{
			// Ensures the renderer first, so this works even before OnPreRender has run.
			this.EnsureRenderer();
			return this.renderer.GetStyleString( style );
		}

		public override void Dispose()
       
        {
			// Disposes the license before the base control is disposed, and clears the field so
			// the license is disposed only once.
			if(this.license != null)
            {
                ((System.ComponentModel.License)this.license).Dispose();
            }
            this.license = null;

			base.Dispose();
		}
		
		#endregion CSS Style Sheet
    }
}
