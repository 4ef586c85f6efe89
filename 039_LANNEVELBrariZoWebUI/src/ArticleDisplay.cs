/*
 * Renders a single news article as HTML inside an ASP.NET WebControl, with optional templates for
 * its attachments. For an HTML article, the body is cut out of its surrounding document and each
 * quoted cid: reference is swapped for an attachment link or the rendered ContentIDTemplate output
 * before the markup is sanitized. For a plain-text article, the text passes through a fixed chain:
 * encoding with smiley images, joining soft line breaks, nesting quote blocks, escaping spaces,
 * then linking URLs, addresses and newsgroup references, with *bold*, /italic/ and _underline_
 * applied to the text between links. Attachment templates become child controls when the control
 * is data-bound, and RenderContents writes the article HTML ahead of those children.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANNEVEL.BrariZo.Common;
using System.Text.RegularExpressions;
using System.Web;
using System.ComponentModel;
using System.Configuration;
using LANNEVEL.Common.Collections;
using System.Web.UI.HtmlControls;
using System.IO;

namespace LANNEVEL.BrariZo.Web.UI
{
	/// <summary>
	/// Summary description for ArticleDisplay.
	/// </summary>
	[ToolboxData("<{0}:ArticleDisplay runat=server></{0}:ArticleDisplay>")]
	[ParseChildren( true )]
	public class ArticleDisplay : WebControl 
	{
		/// <summary>
		/// Smiley tokens paired by index with the image names in _strSmilyFiles, so both arrays
		/// must keep the same length and order.
		/// </summary>
		private static string[] _strSmilies =
			new string[] { ":-)", ":)", ":-(", ":(", "<G>", "<BG>", "=)", ";-)", ";)", "<g>", "<bg>" };

		private static string[] _strSmilyFiles =
			new string[] { "happy.gif", "happy.gif", "unhappy.gif", "unhappy.gif", "grin.gif", "grin.gif", "happy.gif", "wink.gif", "wink.gif",
			"grin.gif", "grin.gif" };
		
		/// <summary>
		/// Quote prefixes as they appear after HTML encoding. Each spaced form precedes its bare
		/// form so that "&amp;gt; " consumes its space instead of leaving it to be counted as
		/// indentation.
		/// </summary>
		private static string[] QUOTE_CHARS = new string[] { "&gt; ", "| ", "&gt;", "|" };

		/// <summary>
		/// Matches a single- or double-quoted "cid:" reference; group 1 is the identifier without
		/// the quotes or the prefix.
		/// </summary>
		private static Regex _oContentIDRegex = new Regex(@"['\""]cid\:([^'\""]*)['\""]", RegexOptions.Compiled);
		private static Regex _oUrlRegex = new Regex( @"([a-zA-Z]+\://([a-zA-Z0-9\-]+)(\.[a-zA-Z0-9\-]+)*(\:[0-9]+)?(/\S*[^\.>\""\s])*/?)", RegexOptions.Compiled );
		private static Regex _oEMailRegex = new Regex( @"[a-zA-Z0-9][a-zA-Z0-9\-_\.]*@([a-zA-Z0-9\-]+)(\.[a-zA-Z0-9\-]+)*", RegexOptions.Compiled );
		private static Regex _oNewsRegex = new Regex( @"news\:([a-zA-Z0-9$\.]*@[a-zA-Z0-9\-]+(\.[a-zA-Z0-9\-]+)*)", RegexOptions.Compiled );
		/// <summary>
		/// Group 1 is the newsgroup name after the host, which becomes a relative link to "/name".
		/// </summary>
		private static Regex _oGroupNameRegex = new Regex( @"news\://[a-zA-Z0-9\-\.]+/([a-zA-Z0-9\.\-_]+)", RegexOptions.Compiled );
		private static Regex _oGroupListRegex = new Regex( @"news\://[a-zA-Z0-9\-\.]+/?", RegexOptions.Compiled );

		/// <summary>
		/// Group 1 is the leading boundary, group 2 the text to format and group 3 the trailing
		/// boundary; AddText relies on these three group numbers.
		/// </summary>
		private static Regex _oBoldRegex = new Regex( @"(^|\s)\*([\w\s]*)\*(\s|$)", RegexOptions.Compiled );
		private static Regex _oItalicRegex = new Regex( @"(^|\s)/([\w\s]*)/(\s|$)", RegexOptions.Compiled );
		/// <summary>
		/// The inner class lists Unicode letter and digit categories instead of \w, which would
		/// also admit the underscore delimiter itself.
		/// </summary>
		private static Regex _oUnderlineRegex = new Regex( @"(^|\s)_([\p{Ll}\p{Lu}\p{Lt}\p{Lo}\p{Nd}\x203F\x2040\x2054\x30FB\xFE33\xFE34\xFE4D\xFE4E\xFE4F\xFF3F\xFF6F\s]*)_(\s|$)", RegexOptions.Compiled );

		/// <summary>
		/// Held only in a field, not view state, so the page must assign it on every request before
		/// data binding and rendering.
		/// </summary>
		private NewsArticle _oArticle;

		private ITemplate _oAttachmentHeaderTemplate;
		private ITemplate _oAttachmentTemplate;
		private ITemplate _oAttachmentFooterTemplate;
		private ITemplate _oContentIDTemplate;

		/// <summary>
		/// Initializes a new instance of the <see cref="ArticleDisplay"/> class.
		/// </summary>
		public ArticleDisplay()
		{
		}

		/// <summary>
		/// Gets/Sets the article to be displayed
		/// </summary>
		public NewsArticle Article
		{
			get { return _oArticle; }
			set { _oArticle = value; }
		}

		/// <summary>
		/// Gets/Sets whether or not smilies should be replaced by images (if the current article is a text one)
		/// </summary>
		[Category( "Appearance" )]
		public bool UseSmilies
		{
			get
			{
				// Precedence is view state, then the same-named appSettings key, then true. A
				// configured string other than "true" or "false" makes Convert.ToBoolean throw.
				Object oValue = ViewState[ "UseSmilies" ];
				if ( oValue == null ) oValue = ConfigurationManager.AppSettings[ "UseSmilies" ];
				if ( oValue == null ) oValue = true;
				return Convert.ToBoolean( oValue );
			}

			set
			{
				// A value set here persists across postbacks and overrides the configuration
				// setting.
				ViewState[ "UseSmilies" ] = value;
			}
		}
		
		/// <summary>
		/// Gets/Sets whether or not text like *Text* will be replaced with <b>Text</b>
		/// </summary>
		[Category("Appearance")]
		public bool UseTextFormatting
		{
			get
			{
				// Same lookup order as UseSmilies: view state, appSettings, then true.
				Object oValue = ViewState[ "UseTextFormatting" ];
				if ( oValue == null ) oValue = ConfigurationManager.AppSettings[ "UseTextFormatting" ];
				if ( oValue == null ) oValue = true;
				return Convert.ToBoolean( oValue );
			}

			set
			{
				ViewState[ "UseTextFormatting" ] = value;
			}
		}

		[PersistenceMode( PersistenceMode.InnerProperty ), TemplateContainer( typeof( AttachmentOverviewContainer ) )]
		public ITemplate AttachmentHeaderTemplate
		{
			get { return this._oAttachmentHeaderTemplate; }
			set { this._oAttachmentHeaderTemplate = value; }
		}

		[PersistenceMode( PersistenceMode.InnerProperty ), TemplateContainer( typeof( AttachmentContainer ) )]
		public ITemplate AttachmentTemplate
		{
			get { return this._oAttachmentTemplate; }
			set { this._oAttachmentTemplate = value; }
		}

		[PersistenceMode( PersistenceMode.InnerProperty ), TemplateContainer( typeof( AttachmentOverviewContainer ) )]
		public ITemplate AttachmentFooterTemplate
		{
			get { return this._oAttachmentFooterTemplate; }
			set { this._oAttachmentFooterTemplate = value; }
		}

		[PersistenceMode( PersistenceMode.InnerProperty ), TemplateContainer( typeof( ContentIDContainer ) )]
		public ITemplate ContentIDTemplate
		{
			get { return this._oContentIDTemplate; }
			set { this._oContentIDTemplate = value; }
		}
		
		protected override void OnDataBinding(EventArgs e)
		{
			base.OnDataBinding(e);

			// Building the children here means DataBind creates the template containers, and each
			// container binds itself as it is created.
			this.EnsureChildControls();
		}
		
		protected override void CreateChildControls()
		{
		    base.CreateChildControls();

			// Templates are instantiated only when there is at least one attachment, so no header
			// or footer appears for articles without attachments. ClientArticle must be non-null.
			if (Article != null && Article.ClientArticle.Attachments.Count > 0)
			{
 				if (AttachmentHeaderTemplate != null)
				{
					AttachmentOverviewContainer container = new AttachmentOverviewContainer(Article);
					AttachmentHeaderTemplate.InstantiateIn( container );
					this.Controls.Add( container );
					container.DataBind();
			    }

				if (AttachmentTemplate != null)
				{
					for (int i = 0; i < Article.ClientArticle.Attachments.Count; i++)
					{
						// Each container carries the attachment's position, so a template can read
						// Index and the lazily resolved Attachment.
						AttachmentContainer container = new AttachmentContainer(Article, i);
						AttachmentTemplate.InstantiateIn( container );
						this.Controls.Add( container );
						container.DataBind();
			        }
			    }

  				if (AttachmentFooterTemplate != null)
				{
					AttachmentOverviewContainer container = new AttachmentOverviewContainer(Article);
					AttachmentFooterTemplate.InstantiateIn( container );
					this.Controls.Add( container );
					container.DataBind();
			    }
			}

			return;
		}
		
		/// <summary>
		/// Renders the HTML content for the text to the target writer
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.BeginRender();
			// The article body is written before the template child controls, so attachment markup
			// always follows the text.
			writer.Write( GetHtmlContent() );
			base.RenderContents( writer );
			writer.EndRender();
		}

		/// <summary>
		/// Builds the text content and returns it as HTML
		/// </summary>
		/// <returns>HTML representing the message</returns>
		private string GetHtmlContent()
		{
			if ( Article == null ) return string.Empty;

			if ( !string.IsNullOrEmpty( Article.ClientArticle.Html ) )
			{
				string strHtmlText = Article.ClientArticle.Html;

				// Strip <html> <head> and <body> blocks, since we can't contain this in our downlevel version...
				if ( strHtmlText.ToLowerInvariant().Contains( "<body" ) )
				{
					// Keeps everything after the ">" that closes the opening body tag. If no ">"
					// follows, IndexOf returns -1 and the +1 makes the substring start at 0, so
					// the text is left whole.
					strHtmlText = strHtmlText.Substring( strHtmlText.IndexOf( ">", strHtmlText.ToLowerInvariant().IndexOf( "<body" ) ) + 1 );
				}
				if ( strHtmlText.ToLowerInvariant().Contains( "</body" ) )
				{
					strHtmlText = strHtmlText.Substring( 0, strHtmlText.ToLowerInvariant().IndexOf( "</body" ) );
				}
				if ( strHtmlText.ToLowerInvariant().Contains( "<base" ) )
				{
					// Cuts out only the first base tag, from "<base" through its next ">".
					strHtmlText = strHtmlText.Substring( 0, strHtmlText.ToLowerInvariant().IndexOf( "<base" ) ) +
						strHtmlText.Substring( strHtmlText.IndexOf( ">",  strHtmlText.ToLowerInvariant().IndexOf( "<base" ) ) + 1 );
				}

				int iSearchFrom = 0;
				while ( true )
				{
					Match oAttachmentCID = _oContentIDRegex.Match( strHtmlText, iSearchFrom );
					if ( oAttachmentCID == null || !oAttachmentCID.Success ) break;

					// The identifier is wrapped in angle brackets because that is the form
					// compared with each attachment's Identifier and handed to ContentIDContainer.
					string strCID = "<" + oAttachmentCID.Groups[ 1 ].Value + ">";				
					string strReplacement = null;

					if ( ContentIDTemplate == null )
					{
						for ( int i = 0 ; i < Article.ClientArticle.Attachments.Count ; i++ )
						{
							if ( Article.ClientArticle.Attachments[ i ].Identifier == strCID )
							{
								// The link targets the session's current group, falling back to
								// the article's first linked group.
								Newsgroup oGroup = BrariZoSession.CurrentGroup ?? Article.LinkedNewsgroups[ 0 ].Newsgroup;

								strReplacement = UrlHelper.GetAttachmentLink( this, Article, oGroup, i );
								break;
							}
						}
					}

					else //<- if (ContentIDTemplate == null)
					{
						ContentIDContainer oContainer = new ContentIDContainer( Article, strCID );
						ContentIDTemplate.InstantiateIn( oContainer );
						oContainer.DataBind();

						using ( StringWriter oWriter = new StringWriter() )
						{
							HtmlTextWriter oTextWriter = new HtmlTextWriter( oWriter );

							foreach ( Control oControl in oContainer.Controls )
							{
								// Only the container's children are rendered, so the container's
								// own wrapper element is not part of the replacement.
								oControl.RenderControl( oTextWriter );
							}

							strReplacement = oWriter.ToString().Trim();
						}
					}

					// Replaces only the text between the quotes and keeps both quote characters.
					// For 'cid:x1' at index 10 with length 9, seven characters from index 11 are
					// removed and the link is inserted there. If no attachment matches, the
					// reference becomes an empty string.
					strHtmlText = strHtmlText.Remove( oAttachmentCID.Index + 1,
							oAttachmentCID.Length - 2 ).Insert( oAttachmentCID.Index + 1, strReplacement ?? "" );
					
					iSearchFrom = oAttachmentCID.Index + oAttachmentCID.Length;
				}

				// The poster's markup is cleaned of scripts and event handlers before it reaches the page.
				return new Ganss.Xss.HtmlSanitizer().Sanitize( strHtmlText );
			}
			else
			{
				// Encode, Escape/Smiley spaces
				string strText = HtmlEncodeTextWithSmilies( Article.ClientArticle.Text );

				// Replace CLRFs that are kind of faked new-lines with <br />
				strText = AddQuoteBlocks( RemoveLineBreaks( strText ) );

				// Replace spaces
				strText = EscapeSpaces( strText );

				// Match Hyperlinks
				StringBuilder oOutput = new StringBuilder();
				int iSearchFrom = 0;
				
				while( true )
				{
					Match oMatch = _oUrlRegex.Match( strText, iSearchFrom );
					Match oEMailMatch = _oEMailRegex.Match( strText, iSearchFrom );
					Match oNewsMatch = _oNewsRegex.Match( strText, iSearchFrom );
					Match oGroupNameMatch = _oGroupNameRegex.Match( strText, iSearchFrom );
					Match oGroupListMatch = _oGroupListRegex.Match( strText, iSearchFrom );

					Match oClosestMatch = null;
					
					if ( oNewsMatch.Success ) oClosestMatch = oNewsMatch;
					
					if ( oGroupNameMatch.Success )
						if ( oClosestMatch == null || oGroupNameMatch.Index < oClosestMatch.Index )
							oClosestMatch = oGroupNameMatch;

					if ( oGroupListMatch.Success )
						if ( oClosestMatch == null || oGroupListMatch.Index < oClosestMatch.Index )
							oClosestMatch = oGroupListMatch;

					if ( oMatch.Success )
						if ( oClosestMatch == null || oMatch.Index < oClosestMatch.Index )
							oClosestMatch = oMatch;

					if ( oEMailMatch.Success )
						if ( oClosestMatch == null || oEMailMatch.Index < oClosestMatch.Index )
							oClosestMatch = oEMailMatch;

					// If we didn't find a match, we're done
					if ( oClosestMatch == null ) break;

					// Append text leading up to our URL
					string strLeadingText = strText.Substring( iSearchFrom, oClosestMatch.Index - iSearchFrom );
					
					if ( strLeadingText != string.Empty )
						AddText( oOutput, strLeadingText );

					// After encoding, a literal double quote can only come from markup this
					// control inserted, such as the smiley image attributes. A match right after
					// one is therefore copied unchanged instead of being wrapped in a second link.
					if ( strLeadingText.EndsWith( "\"" ) )
						oOutput.Append( oClosestMatch.Value );
					else
					{
						// Has our Match been an URL or an e-mail adress?
						string strURL = "<a href=\"";

						if ( oClosestMatch == oMatch ) strURL += oClosestMatch.Value;
						else if ( oClosestMatch == oEMailMatch ) strURL += "mailto:" + oClosestMatch.Value;
						else if ( oClosestMatch == oNewsMatch ) strURL += "#" + oClosestMatch.Groups[ 1 ].Value;
						else if ( oClosestMatch == oGroupNameMatch ) strURL += "/" + oClosestMatch.Groups[ 1 ].Value;
						else if ( oClosestMatch == oGroupListMatch ) strURL += "/";

						strURL += "\">" + oClosestMatch.Value + "</a>";
						oOutput.Append( strURL );
					}

					// Scanning resumes after the whole match, so the text of a link never goes
					// through AddText formatting.
					iSearchFrom = oClosestMatch.Index + oClosestMatch.Length;
				}

				// Append trailing text (if available)
				if ( iSearchFrom < strText.Length )
					AddText( oOutput, strText.Substring( iSearchFrom ) );

				return oOutput.ToString();
			}
		}

		private static string EscapeSpaces( string text )
		{
		    // A space at the start of a line and the second space of each pair become
		    // non-breaking. For example, "a    b" becomes "a &nbsp; &nbsp;b", keeping runs of
		    // spaces that HTML would otherwise collapse.
		    text = text.Replace( "\n ", "\n&nbsp;" );
		    text = text.Replace( "  ", " &nbsp;" );

		    return text;
		}

		private static string RemoveLineBreaks( string text )
		{
			// Splitting on CRLF only means lone LF characters stay inside a line. An empty text
			// yields one empty element, so the result is empty.
			string[] strLines = text.Split( new string[] { "\r\n" }, StringSplitOptions.None );
		    StringBuilder oBuilder = new StringBuilder();

		    for ( int i = 0 ; i < strLines.Length - 1 ; i++ )
		    {
		        string strLine = strLines[ i ];
		        string strNextLine = strLines[ i + 1 ];

		        // A line ending in a space followed by a non-blank line counts as a soft wrap. The
		        // two lines are joined with one space, and the next line's quote markers are
		        // stripped so they don't reappear mid-paragraph.
		        if ( strLine.EndsWith( " " ) && strNextLine.Trim().Length > 0 )
		        {
		            oBuilder.Append( strLine.TrimEnd( new char[] { ' ' } ) );
		            oBuilder.Append( " " );

					strLines[ i + 1 ] = RemoveQuoting( strLines[ i + 1 ] );
		        }
		        else
		        {
		            oBuilder.Append( strLine );
					// The CRLF is kept after the break tag so AddQuoteBlocks can split the text
					// into the same lines again and read each line's quote prefix.
					oBuilder.Append( " <br />\r\n" );
		        }
		    }

		    oBuilder.Append( strLines[ strLines.Length - 1 ] );

		    return oBuilder.ToString();
		}

		private static string RemoveQuoting( string text )
		{
			int iLevel;
			return RemoveQuoting( text, out iLevel );
		}

		private static int GetQuoteLevel( string text )
		{
			int iLevel;
			RemoveQuoting( text, out iLevel );
			return iLevel;
		}

		private static string RemoveQuoting( string text, out int quoteLevel )
		{
			string strOriginal = text;

			// TrimStart with an empty array trims all leading whitespace. The trimmed part is
			// saved so it can be put back in front of the unquoted text.
			text = text.TrimStart( new char[0] );

			string strSpacesBefore = ( text.Length == strOriginal.Length ? "" : strOriginal.Substring( 0, strOriginal.Length - text.Length ) );

			quoteLevel = 0;
			bool bTrimmed;

			do
			{
				bTrimmed = false;

				// One pass over the prefixes can strip several markers in turn. For "&gt; &gt;
				// hi", "&gt; " removes the first marker and "&gt;" the second, giving level 2 and
				// the text " hi".
				foreach ( string strQuote in QUOTE_CHARS )
				{
					if ( text.StartsWith( strQuote ) )
					{
						strOriginal = text.Substring( strQuote.Length );
						text = strOriginal.TrimStart( new char[ 0 ] );

						string strSpace = ( text.Length == strOriginal.Length ? "" : strOriginal.Substring( 0, strOriginal.Length - text.Length ) );
						
						strSpacesBefore += strSpace;
						quoteLevel++;
						bTrimmed = true;
					}
				}
			}
			while ( bTrimmed );
			
			// The whitespace that preceded and separated the markers is kept and placed before the
			// remaining text.
			text = strSpacesBefore + text;
			return text;
		}

		private static string AddQuoteBlocks(string text)
		{
			StringBuilder oBuilder = new StringBuilder();

			string[] strLines = text.Split( new string[] { "\r\n" }, StringSplitOptions.None );

			int iLastLevel = 0;

			foreach ( string strLine in strLines )
			{
				int iLevel = GetQuoteLevel( strLine );

				int iTempLevel = iLevel;

				// Opens one quote div per level gained and closes one per level lost. Levels 0, 2,
				// 1 across three lines give two opening tags before the second line and one
				// closing tag before the third.
				for (; iLevel > iLastLevel ; iLevel-- )
				{
					oBuilder.Append("<div class=\"quote\">");
				}

				for ( ; iLevel < iLastLevel ; iLevel++ )
					oBuilder.Append("</div>");

				// Lines are joined without their CRLF; the line break comes from the break tag
				// RemoveLineBreaks left at the end of each line.
				oBuilder.Append( RemoveQuoting( strLine ));

				iLastLevel = iTempLevel;
			}

			// Closes any quote levels still open after the last line so the div tags balance.
			for (; iLastLevel > 0 ; iLastLevel-- )
			{
				oBuilder.Append("</div>");
			}

			return oBuilder.ToString();
		}

		private void AddText( StringBuilder sb, string text )
		{
			if ( !UseTextFormatting )
			{
				sb.Append( text );
				return;
			}
			
			int iSearchFrom = 0;

			while ( true )
			{
				Match oBold = _oBoldRegex.Match( text, iSearchFrom );
				Match oItalics = _oItalicRegex.Match( text, iSearchFrom );
				Match oUnderline = _oUnderlineRegex.Match( text, iSearchFrom );

				Match oClosestMatch = null;
				if ( oBold.Success ) oClosestMatch = oBold;
				if ( oItalics.Success ) if ( oClosestMatch == null || oItalics.Index < oClosestMatch.Index ) oClosestMatch = oItalics;
				if ( oUnderline.Success ) if ( oClosestMatch == null || oUnderline.Index < oClosestMatch.Index ) oClosestMatch = oUnderline;

				if ( oClosestMatch == null ) break;

				// The copied text includes group 1, so whitespace before the marker stays outside
				// the formatting tag.
				string strSubset = text.Substring( iSearchFrom, oClosestMatch.Index - iSearchFrom + oClosestMatch.Groups[ 1 ].Length );
				if ( strSubset != string.Empty ) sb.Append( strSubset );

				string strTag = "";

				if ( oClosestMatch == oBold ) strTag = "b";
				else if ( oClosestMatch == oItalics ) strTag = "i";
				else if ( oClosestMatch == oUnderline ) strTag = "u";

				sb.AppendFormat( "<{0}>{1}</{0}>", strTag, oClosestMatch.Groups[ 2 ].Value );

				// Resumes before group 3, so the trailing whitespace can act as the leading
				// boundary of the next match. In "*a* *b*", the first match ends at index 4, but
				// the search restarts at 3 so " *b*" is also found.
				iSearchFrom = oClosestMatch.Index + oClosestMatch.Length - oClosestMatch.Groups[ 3 ].Length;
			}

			if ( iSearchFrom < text.Length )
			{
				sb.Append( text.Substring( iSearchFrom ) );
			}
		}

		private string HtmlEncodeTextWithSmilies( string text )
		{
			if ( !UseSmilies )
			{
				return HttpUtility.HtmlEncode( text );
			}
			
			StringBuilder oBuilder = new StringBuilder();
			int iOldStart = 0;
			
			while(true)
			{
				int strClosestMatch = -1;
				int iClosestPos = int.MaxValue;

				for ( int i = 0 ; i < _strSmilies.Length ; i++ )
				{
					// Each token is searched from the current position and the smallest index
					// wins. On equal positions the lower array index is kept because the
					// comparison is strict.
					int iFound = text.IndexOf( _strSmilies[ i ], iOldStart );
					if ( iFound > -1 && iFound < iClosestPos )
					{
						strClosestMatch = i;
						iClosestPos = iFound;
					}
				}
				
				if ( strClosestMatch == -1 ) break;

				string strSubset = text.Substring( iOldStart, iClosestPos - iOldStart );
				// Only the text between smilies is encoded; the generated img markup is appended
				// as-is.
				if ( strSubset != string.Empty ) oBuilder.Append( HttpUtility.HtmlEncode( strSubset ) );
				
				oBuilder.AppendFormat( "<img src=\"{0}\" alt=\"{1}\" />",
					UrlHelper.GetAbsoluteUrl( "~/smilies/" + _strSmilyFiles[ strClosestMatch ] ),
					_strSmilies[ strClosestMatch ] );

				// Skips past the token just replaced so it is not found again.
				iOldStart = iClosestPos + _strSmilies[ strClosestMatch ].Length;
			}

			if ( iOldStart < text.Length )
			{
				oBuilder.Append( HttpUtility.HtmlEncode( text.Substring( iOldStart ) ) );
			}

			return oBuilder.ToString();
		}

		/// <summary>
		/// Naming container that gives header and footer template controls unique IDs and exposes
		/// the article to their binding expressions.
		/// </summary>
		public class AttachmentOverviewContainer: WebControl, INamingContainer
		{
			private NewsArticle _oArticle;

			internal AttachmentOverviewContainer( NewsArticle article )
			{
				this._oArticle = article;
			}

			/// <summary>
			/// Gets the article which defines this overview
			/// </summary>
			public NewsArticle Article
			{
				get { return _oArticle; }
			}
		}

		public class AttachmentContainer: AttachmentOverviewContainer
		{
			private ClientNewsArticleAttachment _oAttachment;
			private int _iIndex;

			internal AttachmentContainer( NewsArticle article, int index ) : base( article )
			{
				this._iIndex = index;
			}

			public int Index
			{
				get { return this._iIndex; }
			}

			/// <summary>
			/// Gets the attachment object defining the attachment.
			/// </summary>
			public ClientNewsArticleAttachment Attachment
			{
				get
				{
					if ( _oAttachment == null )
						_oAttachment = Article.ClientArticle.Attachments[ Index ];

					return _oAttachment;
				}
			}
		}

		public class ContentIDContainer: AttachmentOverviewContainer
		{
			private string _strContentID;

			internal ContentIDContainer( NewsArticle article, string contentID ) : base ( article )
			{
				this._strContentID = contentID;
			}

			/// <summary>
			/// Holds the identifier in angle brackets as built in GetHtmlContent, not the bare cid
			/// value from the markup.
			/// </summary>
			public string ContentID
			{
				get { return _strContentID; }
			}
		}
	}
}
