namespace Infragistics.WebUI.WebSpellChecker
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Web.UI;

	using Infragistics.WebUI.Design;
	using Infragistics.WebUI.Shared;
	using Infragistics.WebUI.WebControls;

	/// <summary>
	/// Web Spell Checker Client Events.
	/// </summary>
	public class WebSpellCheckerClientEvents :
		SmartClientEvents
	{
		#region member

		/// <summary>
		/// The design-time editor is named by an assembly-qualified type string, so this assembly
		/// needs no compile-time reference to the design assembly; the name, version and key must
		/// match the deployed design assembly or the editor cannot be loaded.
		/// </summary>
		private const string ClientSideEventEditorTypeName = "Infragistics.WebUI.Design.ClientSideEventEditor, Pelvalio.WebUI.Design.v6.2, Version=6.2.20062.1079, Culture=neutral, PublicKeyToken=7dd5c3163f2cd0cb";

		/// <summary>
		/// Each property reads and writes its handler under the name at a fixed index in this
		/// array, so the order here must stay in step with those indexes: GetText 0, SetText 1,
		/// SpellCheckComplete 2, WordCorrected 3, BeforeSpellCheckBegins 4. Reordering or inserting
		/// an entry silently moves a stored handler to another event.
		/// </summary>
		private static readonly string[] clientNames = new string[] {
			"GetText",
			"SetText",
			"SpellCheckComplete",
			"WordCorrected",
			"BeforeSpellCheckBegins"
		};

		#endregion member

		#region Constructor

		/// <summary>
		/// Ctor
		/// </summary>
		internal WebSpellCheckerClientEvents( object owner, bool trackViewState )
			:
			base( owner, trackViewState )
		{
		}

		#endregion Constructor

		#region BeforeSpellCheckBegins

		/// <summary>
		/// Gets or sets the javascript function to be called client side before the spell check begins.
		/// Arguments passed to this script are: oWebSpellChecker, oEvent, uncheckedText.
		/// </summary>
		[Editor(ClientSideEventEditorTypeName, typeof(UITypeEditor))]
		[ClientSideEventArguments( "oWebSpellChecker, oEvent, uncheckedText" )]
		[LocalizedDescription( "LD_WebSpellCheckerClientEvents_P_BeforeSpellCheckBegins" )]
		[NotifyParentProperty( true )]
		[DefaultValue( "" )]
		public string BeforeSpellCheckBegins
		{
			get
			{
				// An unset handler reads back as an empty string, matching the DefaultValue
				// attribute so the designer treats it as default and does not persist it.
				return this.GetValue( WebSpellCheckerClientEvents.clientNames[ 4 ],
					string.Empty );
			}
			set
			{
				this.SetValue( WebSpellCheckerClientEvents.clientNames[ 4 ],
					value );
			}
		}

		#endregion BeforeSpellCheckBegins

		#region GetText

		/// <summary>
		/// Gets or sets the javascript function to be called client side when getting the text to be checked.
		/// Arguments passed to this script are: oWebSpellChecker, oEvent, uncheckedText.
		/// </summary>
		[Editor(ClientSideEventEditorTypeName, typeof(UITypeEditor))]
		[ClientSideEventArguments( "oWebSpellChecker, oEvent, uncheckedText" )]
		[LocalizedDescription( "LD_WebSpellCheckerClientEvents_P_GetText" )]
		[NotifyParentProperty( true )]
		[DefaultValue( "" )]
		public string GetText
		{
			get
			{
				return this.GetValue( WebSpellCheckerClientEvents.clientNames[ 0 ],
					string.Empty );
			}
			set
			{
				this.SetValue( WebSpellCheckerClientEvents.clientNames[ 0 ],
					value );
			}
		}

		#endregion GetText

		#region SetText

		/// <summary>
		/// Gets or sets the javascript function to be called client side when spell checking is complete.
		/// Arguments passed to this script are: oWebSpellChecker, oEvent, checkedText.
		/// </summary>
		[Editor(ClientSideEventEditorTypeName, typeof(UITypeEditor))]
		[ClientSideEventArguments( "oWebSpellChecker, oEvent, checkedText " )]
		[LocalizedDescription( "LD_WebSpellCheckerClientEvents_P_SetText" )]
		[NotifyParentProperty( true )]
		[DefaultValue( "" )]
		public string SetText
		{
			get
			{
				// Index 1 is the SetText entry, even though SetText is the second property
				// declared in this file.
				return this.GetValue( WebSpellCheckerClientEvents.clientNames[ 1 ],
					string.Empty );
			}
			set
			{
				this.SetValue( WebSpellCheckerClientEvents.clientNames[ 1 ],
					value );
			}
		}

		#endregion SetText

		#region SpellCheckComplete

		/// <summary>
		/// Gets or sets the javascript function to be called client side after the spell check is complete.
		/// Arguments passed to this script are: oWebSpellChecker, oEvent, uncheckedText, checkedText.
		/// </summary>
		[Editor(ClientSideEventEditorTypeName, typeof(UITypeEditor))]
		[ClientSideEventArguments( "oWebSpellChecker, oEvent, uncheckedText, checkedText" )]
		[LocalizedDescription( "LD_WebSpellCheckerClientEvents_P_SpellCheckComplete" )]
		[NotifyParentProperty( true )]
		[DefaultValue( "" )]
		public string SpellCheckComplete
		{
			get
			{
				return this.GetValue( WebSpellCheckerClientEvents.clientNames[ 2 ],
					string.Empty );
			}
			set
			{
				this.SetValue( WebSpellCheckerClientEvents.clientNames[ 2 ],
					value );
			}
		}

		#endregion SpellCheckComplete

		#region WordCorrected

		/// <summary>
		/// Gets or sets the javascript function to be called client side when a word was corrected.
		/// Arguments passed to this script are: oWebSpellChecker, oEvent, uncheckedWord, checkedWord.
		/// </summary>
		[Editor(ClientSideEventEditorTypeName, typeof(UITypeEditor))]
		[ClientSideEventArguments( "oWebSpellChecker, oEvent, uncheckedWord, checkedWord" )]
		[LocalizedDescription( "LD_WebSpellCheckerClientEvents_P_WordCorrected" )]
		[NotifyParentProperty( true )]
		[DefaultValue( "" )]
		public string WordCorrected
		{
			get
			{
				return this.GetValue( WebSpellCheckerClientEvents.clientNames[ 3 ],
					string.Empty );
			}
			set
			{
				this.SetValue( WebSpellCheckerClientEvents.clientNames[ 3 ],
					value );
			}
		}

		#endregion WordCorrected

		#region GetClientEventNameList

		/// <summary>
		/// Returns the list of client events that can be set for the current control.
		/// </summary>
		protected override string[] GetClientEventNameList()
		{
			// The same array that keys the stored values is returned here, so the list of settable
			// events and the names the properties use cannot drift apart. Callers receive the
			// shared static array itself, and changing its elements would change the keys for
			// every instance.
			return WebSpellCheckerClientEvents.clientNames;
		}

		#endregion GetClientEventNameList
	}
}
