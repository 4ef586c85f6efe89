/*
 * Builds a web control for composing a news article, either in an HTML editor with spell checking,
 * file upload and quoting, or in a plain multi-line text box, and turns the posted content into a
 * NewsArticle. On the first request it creates a temporary upload folder and seeds the editor with
 * a quoted copy of the ReplyTo article, an optional attribution line and the current session's
 * signature. View state then carries the mode, reply key, quote flag and upload path across
 * postbacks. Validate checks that the upload folder still exists, GetArticle either dot-escapes
 * the plain text or builds a MIME multipart body and sets the References header, and CleanUpFiles
 * deletes the upload folder. For the HTML body, a plain-text alternative is made by walking the
 * editor's XHTML, and the uploaded files are added as attachments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using LANNEVEL.BrariZo.Web;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.AccessControl;
using Infragistics.WebUI.WebHtmlEditor;
using Infragistics.WebUI.WebSpellChecker;
using System.IO;
using System.Text.RegularExpressions;
using LANNEVEL.Common;
using LANNEVEL.Common.MIME;
using LANNEVEL.Common.Reflection;
using Message=LANNEVEL.Common.MIME.Message;

namespace LANNEVEL.BrariZo.Web.UI
{
    /// <summary>
    /// Acts as a naming container, so child IDs such as HtmlEditor and ArticleTextBox are scoped to
    /// each instance, and implements IValidator through Validate, IsValid and ErrorMessage.
    /// </summary>
    [ToolboxData("<{0}:ArticlePost runat=server></{0}:ArticlePost>")]
    public class ArticlePost : WebControl, INamingContainer, IValidator
    {
        /// <summary>
        /// True, the constructor default, uses the HTML editor and MIME output; false uses the
        /// plain text box and a text/plain body.
        /// </summary>
        bool _bHtml;
        public ArticlePost()
        {
            this._bHtml = true;
            // _bValid starts true on each new instance and only Validate sets it false, so an
            // error shows for the one request that found it.
            this._bValid = true;
            this._strAttributionLine = "";
        }
        public bool Html
        {
            get { return this._bHtml; }
            set { this._bHtml = value; }
        }

        string _strReplyTo;
        public string ReplyTo
        {
            get { return _strReplyTo; }
            set { _strReplyTo = value; }
        }

        /// <summary>
        /// Quoting happens only when this is set and ReplyTo finds an existing article.
        /// </summary>
        bool _bQuote;
        public bool Quote
        {
            get { return _bQuote; }
            set { _bQuote = value; }
        }

        /// <summary>
        /// Template with {Property} or {Property:format} placeholders, filled from the replied-to
        /// article by GetAttributionLine; an empty value leaves the line out.
        /// </summary>
        string _strAttributionLine;
        public string AttributionLine
        {
            get { return _strAttributionLine; }
            set { _strAttributionLine = value; }
        }
        
        #region ViewState
        /// <summary>
        /// The five slots must keep the same indexes as in LoadViewState, with the base control's
        /// own state last at index 4.
        /// </summary>
        protected override object SaveViewState()
        {
            EnsureChildControls();

            object[] state = new object[]
            {
                this._bHtml,
                this._strReplyTo,
                this._bQuote,
                this._strUploadPath,
                base.SaveViewState()
            };
            return state;
        }

        protected override void LoadViewState(object savedState)
        {
            // A null state, such as on the first request, leaves the constructor defaults and any
            // markup-set values in place.
            if (savedState != null)
            {
                object[] state = (object[])savedState;
                this._bHtml = (bool)state[0];
                this._strReplyTo = (string)state[1];
                this._bQuote = (bool)state[2];
                this._strUploadPath = (string)state[3];

                EnsureChildControls();
                base.LoadViewState(state[4]);
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// The editor and text box are built during Init, before view state and posted data are
        /// loaded, so both exist on every request and can receive their posted values; OnPreRender
        /// later drops the one not in use.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.CreateEditor();
        }

        /// <summary>
        /// Calls QuoteReply again; on postbacks it does nothing, and on the first request it sets
        /// the editor text from scratch before appending the signature, so the signature is not
        /// added twice.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.QuoteReply();
            base.CreateChildControls();
        }

        /// <summary>
        /// Order matters here: the toolbar is filled first, QuoteReply fills the editor before it
        /// joins Controls, and the spell checker and editor are linked both ways, through
        /// TextComponent and SpellCheckerID. The upload folder is created only on the first
        /// request; later requests get its path back from view state.
        /// </summary>
        private void CreateEditor()
        {
            this._oHtmlEditor = new WebHtmlEditor();
            this._oHtmlEditor.ID = "HtmlEditor";
            this.PopulateToolbar();
            if (!Page.IsPostBack)
            {
                this.CreateUploadPath();
            }
            this.QuoteReply();
            this.Controls.Add(this._oHtmlEditor);

            WebSpellChecker spellChecker = new WebSpellChecker();
            spellChecker.ID = "SpellChecker";
            spellChecker.TextComponent = this._oHtmlEditor;
            this.Controls.Add(spellChecker);
            // ClientID is read after the spell checker is added to Controls, so it carries this
            // control's naming-container prefix.
            this._oHtmlEditor.SpellCheckerID = spellChecker.ClientID;

            // The plain-text box is 68 columns by 10 rows, and wrap=hard makes the browser post
            // the line breaks it shows.
            this._oTextBox = new TextBox();
            this._oTextBox.ID = "ArticleTextBox";
            this._oTextBox.TextMode = TextBoxMode.MultiLine;
            this._oTextBox.Columns = 68;
            this._oTextBox.Rows = 10;
            this._oTextBox.Attributes.Add("wrap", "hard");
            this.Controls.Add(this._oTextBox);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (this.Html)
            {
                this.Controls.Remove(this._oTextBox);
            }
            else
            {
                this.Controls.Remove(this._oHtmlEditor);
            }
            // The message is HTML-encoded into a red paragraph after the editors, and only when
            // Validate found the upload folder gone during this request.
            if (!this._bValid)
            {
                this.Controls.Add(new LiteralControl("<p style=\"color: red\">" + HttpUtility.HtmlEncode(this._strTimeoutMessage) + "</p>"));
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// Sets the editor's starting text only on the first request. With a reply target and Quote
        /// on, the text is two line breaks, the optional attribution line with its own break, the
        /// rendered article inside a styled quote div, and two more breaks; otherwise it is just
        /// two breaks. The signature is appended in both cases.
        /// </summary>
        private void QuoteReply()
        {
            if (!Page.IsPostBack)
            {
                NewsArticle replyTo = null;
                if (!string.IsNullOrEmpty(this._strReplyTo))
                {
                    // If the lookup yields null, the else branch gives the plain starting text.
                    replyTo = VirtualServer.Current.Articles[this._strReplyTo];
                }

                if (replyTo != null && this._bQuote)
                {
                    // The display is in Controls only while it renders here and is removed again
                    // afterwards.
                    ArticleDisplay display = new ArticleDisplay();
                    this.Controls.Add(display);
                    display.Article = replyTo;

                    // The writers are disposed before ToArray is read, which flushes the
                    // StreamWriter into the stream; MemoryStream.ToArray still works after the
                    // stream is closed. The bytes are decoded as UTF-8, which is the StreamWriter
                    // default encoding.
                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (StreamWriter sw = new StreamWriter(stream))
                        {
                            using (HtmlTextWriter htw = new HtmlTextWriter(sw))
                            {
                                display.RenderControl(htw);
                            }
                        }
                        string RedText = "";

                        RedText += "<br /><br />";

                        if (!string.IsNullOrEmpty(this.AttributionLine))
                        {
                            RedText += this.GetAttributionLine(replyTo) + "<br />";
                        }

                        RedText += "" +
                            "<div class=\"quote\" style=\"border-top: dotted 1px #7F9DB9;border-bottom: dotted 1px #7F9DB9;background-image: url('/App_Themes/Forum/Quote.png');background-repeat: no-repeat;padding: 26px;color: Gray;width: 500px;\">" +
                            Encoding.UTF8.GetString(stream.ToArray()) +
                            "</div>" +
                            "<br /><br />";

                        this._oHtmlEditor.Text = RedText;
                    }
                    this.Controls.Remove(display);
                }
                else
                {
                    this._oHtmlEditor.Text = "<br /><br />";
                }
                AddSignature();
            }
        }

        /// <summary>
        /// Replaces each {...} placeholder in AttributionLine with a value read from replyTo
        /// through NestedPropertyInfo, keeping text outside braces as written. The part before the
        /// first colon names the property and the rest is the format, so a template like
        /// {Date:yyyy-MM-dd} reads Date and formats it with yyyy-MM-dd, while {Subject} is
        /// converted with Convert.ToString. Each substituted value is HTML-encoded.
        /// </summary>
        string GetAttributionLine(NewsArticle replyTo)
        {
            string line = this.AttributionLine;

            Regex r = new Regex("{([^}]*)}");
            line = r.Replace(line, delegate(Match match)
            {
                string v = match.Groups[1].Value;
                string format = null;
                if (v.IndexOf(':') != -1)
                {
                    format = v.Substring(v.IndexOf(':') + 1);
                    v = v.Substring(0, v.IndexOf(':'));
                }

                NestedPropertyInfo propinfo = new NestedPropertyInfo(replyTo, v);
                object value = propinfo.GetValue(replyTo, null);

                string x;
                // A format is used only for IFormattable values; a null value becomes an empty
                // string through Convert.ToString.
                if (value is IFormattable && !string.IsNullOrEmpty(format))
                {
                    x = ((IFormattable)value).ToString(format, null);
                }
                else
                {
                    x = Convert.ToString(value);
                }
                return HttpUtility.HtmlEncode(x);
            });
            return line;
        }

        /// <summary>
        /// Appends the signature from the access-control module's metadata for the current session,
        /// only when metadata exists, is enabled and has a non-empty signature. CRLF pairs become
        /// &lt;br /&gt; so the line breaks show in HTML.
        /// </summary>
        void AddSignature()
        {
            AccessControlModule aclModule = (AccessControlModule)CoreService.Current.GetModule(typeof(AccessControlModule));
            IPrincipalMetaData metadata = aclModule.GetUserMetaData(BrariZoSession.Current);
            if (metadata != null && metadata.EnableMetaData && !string.IsNullOrEmpty(metadata.Signature))
            {
                this._oHtmlEditor.Text += metadata.Signature.Replace("\r\n", "<br />");
            }
        }

        /// <summary>
        /// Creates a fresh temp folder and points the editor's upload target at its client URL. The
        /// relative path is kept in _strUploadPath, and in view state, so later requests can map it
        /// back to the physical folder.
        /// </summary>
        private void CreateUploadPath()
        {
            this._strUploadPath = AttachmentFolderManager.Current.CreateTempDirectory();
            this._oHtmlEditor.UploadedFilesDirectory = this.ResolveClientUrl(this._strUploadPath);
        }

        /// <summary>
        /// After all items are added, the file upload button is looked up and given its own image;
        /// the null check leaves the toolbar as it is if no such button is found.
        /// </summary>
        private void PopulateToolbar()
        {
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.DoubleSeparator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Bold);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Italic);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Underline);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Strikethrough);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Superscript);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Subscript);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Cut);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Copy);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Paste);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Undo);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Redo);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.LeftJustify);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.CenterJustify);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.RightJustify);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.FullJustify);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Indent);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Outdent);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.UnorderedList);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.OrderedList);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.InsertRule);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.RowSeparator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.DoubleSeparator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.FontColor);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.FontHighlight);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.SpecialCharacter);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.InsertTable);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.ToggleBorders);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.InsertLink);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.RemoveLink);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Save);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Open);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Preview);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Print);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.FontName);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.FontSize);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.FontFormatting);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.FontStyle);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Insert);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Zoom);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.SpellCheck);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.WordCount);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.FileUpload);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.ImageUpload);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.RowSeparator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.DoubleSeparator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.InsertImage);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.InsertFlash);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.InsertWindowsMedia);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.Separator);
            _oHtmlEditor.AddToolbarItem(ToolbarItemType.InsertBookmark);
            ToolbarUploadButton uploadButton = (ToolbarUploadButton)_oHtmlEditor.Toolbar.FindByKeyOrType(ActionType.FileUploadButton, null);
            if (uploadButton != null)
            {
                uploadButton.ImageName = "insertfile.gif";
            }
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Deletes the temp upload folder with whatever was uploaded into it; with no path it does
        /// nothing.
        /// </summary>
        public void CleanUpFiles()
        {
            if (!string.IsNullOrEmpty(_strUploadPath))
            {
                AttachmentFolderManager.Current.DeleteTempDirectory(this._strUploadPath);
            }
        }
        #endregion
        #region ParseArticle
        /// <summary>
        /// Builds the article from whichever input is active, then, for replies, sets References to
        /// the target's existing References followed by the ReplyTo value. With existing references
        /// &lt;a&gt; &lt;b&gt; and ReplyTo &lt;c&gt;, the header becomes &lt;a&gt; &lt;b&gt;
        /// &lt;c&gt;; if the target has none or is not found, it is just &lt;c&gt;.
        /// </summary>
        public NewsArticle GetArticle()
        {
            NewsArticle result;
            if (this._bHtml)
            {
                result = this.ParseHtmlArticle();
            }
            else
            {
                result = this.ParseTextArticle();
            }
            if (!string.IsNullOrEmpty(this._strReplyTo))
            {
                string refs = this._strReplyTo;
                NewsArticle target = VirtualServer.Current.Articles[this._strReplyTo];
                if (target != null)
                {
                    string currentrefs = target.GetSingleHeaderString(Headers.References);
                    if (!string.IsNullOrEmpty(currentrefs))
                    {
                        refs = currentrefs + " " + refs;
                    }
                }
                result.SetHeaderValue(Headers.References, refs);
            }
            return result;
        }

        private NewsArticle ParseTextArticle()
        {
            string body = EscapeLeadingPeriods(this._oTextBox.Text);
            NewsArticle article = BrariZoSession.Current.VirtualServer.CreateArticle();
            article.Body = body;
            article.SetHeaderValue("Content-Type", "text/plain; charset=utf-8");
            return article;
        }

        /// <summary>
        /// Doubles a period at the start of the text and after every LF, so ".x\n.y" becomes
        /// "..x\n..y". In dot-terminated transfers such as NNTP, this keeps a line holding only a
        /// period from being read as the end marker. Empty text is returned unchanged.
        /// </summary>
        private string EscapeLeadingPeriods(string s)
        {
            if (s.StartsWith("."))
            {
                s = "." + s;
            }
            s = s.Replace("\n.", "\n..");
            return s;
        }

        private NewsArticle ParseHtmlArticle()
        {
            NewsArticle article = BrariZoSession.Current.VirtualServer.CreateArticle();
            // The boundary is "separator" plus the 32 hex digits of a new GUID, which makes it
            // unlikely to occur inside any part.
            string boundary = "separator" + Guid.NewGuid().ToString("N");
            article.SetHeaderValue("MIME-Version", "1.0");
            article.SetHeaderValue("Content-Type", "multipart/mixed; boundary=\"" + boundary + "\"");

            string alternateText, htmlText;
            try
            {
                GetText(this._oHtmlEditor.TextXhtml, out alternateText, out htmlText);
            }
            catch
            {
                alternateText = null;
                htmlText = this._oHtmlEditor.Text;
            }
            // replace uploaded file urls with cid urls
            htmlText = Regex.Replace(htmlText, @"http[^'\""\s]+" + Regex.Escape(
                this.ResolveUrl(this._strUploadPath) + "/"), "cid:");

            // With an alternative, the layout is multipart/mixed holding multipart/alternative
            // (plain text, then HTML) followed by the attachments. Without one, the HTML part sits
            // directly in multipart/mixed ahead of the attachments.
            Message body = new Message(boundary, true);
            
            if (alternateText != null)
            {
                string altboundary = "separator" + Guid.NewGuid().ToString("N");

                Part alternatives = new Part();
                alternatives.ContentType = "multipart/alternative; boundary=\"" + altboundary + "\"";
                body.Parts.Add(alternatives);
                Part part = new Part();
                part.ContentType = "text/plain; charset=utf-8";
                part.EncodingType = EncodingType.QuotedPrintable;
                part.Data = part.Encoding.GetBytes(EscapeLeadingPeriods(alternateText));
                alternatives.Parts.Add(part);
            }

            Part html = new Part();
            html.ContentType = "text/html; charset=utf-8";
            html.EncodingType = EncodingType.QuotedPrintable;
            // Both text parts are quoted-printable and dot-escaped in the same way as the
            // plain-text path.
            html.Data = html.Encoding.GetBytes(EscapeLeadingPeriods(htmlText));
            if (alternateText == null)
            {
                body.Parts.Add(html);
            }
            else
            {
                // Parts[0] is the alternative container, because it was the first part added to
                // the body.
                body.Parts[0].Parts.Add(html);
            }

            // Every file in the upload folder becomes a base64 attachment named after the file,
            // with a Content-ID of the URL-path-encoded name in angle brackets, so cid: references
            // in the HTML can match it. A missing folder adds no attachments.
            string physicalTempPath = AttachmentFolderManager.Current.GetPhysicalTempPath(this._strUploadPath);
            if (Directory.Exists(physicalTempPath))
            {
                foreach (string file in Directory.GetFiles(physicalTempPath))
                {
                    Part attachment = new Part();
                    attachment.ContentType = MimeTypes.GetMimeType(file);
                    attachment.EncodingType = EncodingType.Base64;
                    attachment.FileName = Path.GetFileName(file);
                    attachment.ContentID = "<" + HttpUtility.UrlPathEncode(attachment.FileName) + ">";
                    attachment.Data = File.ReadAllBytes(file);
                    body.Parts.Add(attachment);
                }
            }

            article.BodyData = body.ToString(false, true);
            return article;
        }

        /// <summary>
        /// Loads the editor's XHTML as XML and builds both outputs from its body: text from
        /// AddText, and html from the same body serialized again under a .quote style. AddText has
        /// to run first because it removes inline styles from quote elements, so the html output
        /// relies on the class style instead. Setting XmlResolver to null keeps the loader from
        /// fetching external resources such as a DTD. Load errors propagate to the catch in
        /// ParseHtmlArticle.
        /// </summary>
        void GetText(string xhtml, out string text, out string html)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            // The editor's XHTML ends without closing tags, so they are appended here. &nbsp; is
            // not a predefined XML entity, so it is replaced by its numeric form before loading
            // and restored in the output below.
            xmldoc.LoadXml(xhtml.Replace("&nbsp;", "&#160;") + "</body></html>");
            // If there is no /html/body, this is null and the walk below throws, which sends
            // ParseHtmlArticle to its fallback.
            XmlNode body = xmldoc.SelectSingleNode("/html/body");

            StringBuilder textSB = new StringBuilder();
            // Both counters are passed by reference, so every level of the recursion shares one
            // running column count and one nesting depth.
            int lineLength = 0;
            int quoteLevel = 0;
            AddText(body, textSB, ref lineLength, ref quoteLevel);
            text = textSB.ToString();

            html =
                "<html><head>" +
                "<style>" +
                ".quote { border-left: solid 2px blue; padding-left: 1em; }" +
                "</style>" +
                "</head>" +
                body.OuterXml.Replace("\u00A0", "&nbsp;") +
                "</html>";
        }

        // The overall strategy here is simple - iterate over the document in depth-first order 
        // and replace elements with the corresponding alternative-text markup. 

        void AddText(XmlNode node, StringBuilder text, ref int lineLength, ref int quoteLevel)
        {
            // Bold, italic and underline, by tag or by inline style, wrap their content in *, /
            // and _. br and p give line breaks, and class quote raises the nesting depth. Only the
            // first matching case applies; any other element just passes through to its children.
            // terminator is appended after the children, and nodeEntered records that quoteLevel
            // must be lowered again, so <b>hi</b> becomes *hi*.
            bool nodeEntered = false;
            string terminator = "";
            // simple case - plain text
            if (node is XmlText)
            {
                XmlText textNode = node as XmlText;
                // line length calculation is a bit inaccurate since formatting tags will cause this to calc line length as greater than 78
                // probably not a big deal - users will just have long lines
                foreach (string word in Regex.Split(textNode.Data, @"\b"))
                {
                    // Splitting on \b yields words and the gaps between them as separate pieces,
                    // so breaks fall only at word boundaries. At column 70, an 8-character word
                    // gives 70+8+1=79, which is over 78, so the word starts a new line behind any
                    // quote marks.
                    if ((lineLength + word.Length + 1) > 78)
                    {
                        text.Append("\r\n");
                        lineLength = AddQuoteChars(text, quoteLevel);
                    }
                    // Non-breaking spaces become plain spaces in the text version.
                    text.Append(word.Replace('\u00A0', ' '));
                    lineLength += word.Length;
                }
            }
            else if (node is XmlElement)
            {
                XmlElement element = node as XmlElement;
                if (element.LocalName == "br")
                {
                    text.Append("\r\n");
                    lineLength = AddQuoteChars(text, quoteLevel);
                }
                else if (element.LocalName == "p")
                {
                    if (text.Length > 0)
                    {
                        // stuffing a newline into the text stream so that we maintain breaks between paragraphs
                        // end visitation for the paragraph itself will add another one for the paragraph break
                        text.Append("\r\n");
                    }
                    lineLength = AddQuoteChars(text, quoteLevel);
                    terminator = "\r\n";
                }
                else if (element.LocalName == "b" || (element.Attributes["style"] != null && element.Attributes["style"].Value.Contains("font-weight: bold")))
                {
                    text.Append("*");
                    lineLength++;
                    terminator = "*";
                }
                else if (element.LocalName == "i" || (element.Attributes["style"] != null && element.Attributes["style"].Value.Contains("font-style: italic")))
                {
                    text.Append("/");
                    lineLength++;
                    terminator = "/";
                }
                else if (element.LocalName == "u" || (element.Attributes["style"] != null && element.Attributes["style"].Value.Contains("text-decoration: underline")))
                {
                    text.Append("_");
                    lineLength++;
                    terminator = "_";
                }
                else if (element.Attributes["class"] != null && element.Attributes["class"].Value == "quote")
                {
                    // The inline style is removed from the XML node itself, which also changes the
                    // html output that GetText serializes afterwards from the same body.
                    XmlAttribute attr = element.Attributes["style"];
                    if (attr != null)
                    {
                        element.Attributes.Remove(attr);
                    }
                    quoteLevel++;
                    nodeEntered = true;
                    // treat as newline - blank if we're at the top of the buffer
                    if (text.Length > 0)
                    {
                        text.Append("\r\n");
                    }
                    lineLength = AddQuoteChars(text, quoteLevel);
                    terminator = "\r\n";
                }
            }
            // Children are visited in document order, after the opening markup and before the
            // terminator.
            foreach (XmlNode child in node.ChildNodes)
            {
                AddText(child, text, ref lineLength, ref quoteLevel);
            }
            // The level is lowered before the terminator is written, so the closing line break
            // restarts at the outer level's marks; leaving a level-2 quote inside a level-1 quote
            // ends with CRLF and then "> ".
            if (nodeEntered)
            {
                quoteLevel--;
            }
            text.Append(terminator);
            if (terminator.EndsWith("\r\n"))
            {
                lineLength = AddQuoteChars(text, quoteLevel);
            }
            else
            {
                lineLength += terminator.Length;
            }
        }

        /// <summary>
        /// Writes quoteLevel &gt; characters and a space at the start of a new line and returns
        /// quoteLevel + 1, which callers use as the new lineLength; at level 2 it appends "&gt;&gt;
        /// " and returns 3.
        /// </summary>
        int AddQuoteChars(StringBuilder text, int quoteLevel)
        {
            if (quoteLevel > 0)
            {
                text.Append('>', quoteLevel);
                text.Append(' ');
            }
            return quoteLevel + 1;
        }
        #endregion
        #region Validation
        /// <summary>
        /// Reads and writes the timeout text that OnPreRender shows when validation fails.
        /// </summary>
        public string ErrorMessage
        {
            get { return this._strTimeoutMessage; }
            set { this._strTimeoutMessage = value; }
        }

        /// <summary>
        /// Reflects only the result of Validate; assignments are ignored.
        /// </summary>
        public bool IsValid
        {
            get { return this._bValid; }
            set { }
        }

        /// <summary>
        /// In HTML mode with an upload path whose folder no longer exists, the control is marked
        /// invalid and a new empty folder is created at once, so files can be uploaded again before
        /// the next attempt. Text mode, or a folder that still exists, leaves the state valid.
        /// </summary>
        public void Validate()
        {
            if (this._bHtml && !string.IsNullOrEmpty(this._strUploadPath) && !Directory.Exists(AttachmentFolderManager.Current.GetPhysicalTempPath(this._strUploadPath)))
            {
                this._bValid = false;
                CreateUploadPath();
            }
        }
        bool _bValid;
        #endregion

        /// <summary>
        /// Relative path of the temp upload folder from CreateTempDirectory; GetPhysicalTempPath
        /// maps it to a disk folder, and ResolveUrl or ResolveClientUrl map it to a URL.
        /// </summary>
        string _strUploadPath;
        string _strTimeoutMessage = "Your session timed out while composing this message. Any files you uploaded as part of this message have now been deleted. Please re-upload any files to attach to this message and retry.";

        /// <summary>
        /// Both inputs live for the whole request; OnPreRender removes the one not in use from
        /// Controls.
        /// </summary>
        WebHtmlEditor _oHtmlEditor;
        TextBox _oTextBox;
    }
}
