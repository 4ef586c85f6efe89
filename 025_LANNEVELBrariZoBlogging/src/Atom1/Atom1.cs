/*
 * Serves blog feeds in Atom 1.0 format and accepts new entries posted to a newsgroup. For GET,
 * BloggingFormatter drives the output. InitializeFeedHeader opens the feed element and writes its
 * metadata, AddFeedItem writes each retrieved article through Serialize, and FinalizeFeed closes
 * the element, so all three must run in that order on one writer. Any other HTTP method is treated
 * as a post. The body is deserialized, Parse turns it into a NewsArticle with a single-part or
 * multipart body, and the article goes to the core service as a POST command on the current
 * session.
 */
namespace LANNEVEL.BrariZo.Blogging.Atom1 {
    using System;
    using System.Collections;
    using System.Text;
    using System.Web;
    using System.Xml;
    using System.Xml.Serialization;

    using LANNEVEL.Common.Encoding;
    using LANNEVEL.BrariZo.Blogging.Atom;
    using LANNEVEL.BrariZo.Common;
    using LANNEVEL.BrariZo.Web;

    /// <summary>
    /// Implements the Atom 1.0 specification for blogging.
    /// </summary>
    public class Atom1 : BloggingFormatter {
        #region Internal Constants

        /// <summary>
        /// The Atom namespace.
        /// </summary>
        internal const string ATOM_NS = "http://www.w3.org/2005/Atom";

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Atom1"/> class.
        /// </summary>
        public Atom1() {
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Process the request.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> for the request.</param>
        public override void ProcessRequest(HttpContext context) {
            // Only GET produces a feed; every other method, not just POST, falls into the posting
            // branch.
            if(context.Request.HttpMethod == "GET") {
                // GET request, try to process normally
                base.ProcessRequest(context);
            }
            else {
                // POST request, ignore and try to post
                string fullPath = context.Request.Url.AbsolutePath;
                // Takes everything after the second slash as the group name: for /atom1/comp.test,
                // IndexOf returns 6 and the result is comp.test. With no second slash, IndexOf
                // returns -1 and the whole path, leading slash included, is used.
                string newsgroup = fullPath.Substring(fullPath.IndexOf('/', 1) + 1);
                if(newsgroup == null) {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "No newsgroup specified";
                    return;
                }

                // A name that matches no known group is rejected here, before the body is read.
                Newsgroup group = VirtualServer.Current.Newsgroups[newsgroup];
                if(group == null) {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "Invalid newsgroup specified";
                    return;
                }

                // Load and parse posted document
                try {
                    XmlDocument postDoc = new XmlDocument();
                    // With no resolver, external DTDs or entities that the posted document
                    // references are not fetched while loading.
                    postDoc.XmlResolver = null;
                    postDoc.Load(context.Request.InputStream);

                    // Post message
                    NewsArticle article = Atom1.Parse(postDoc, group.Name, null);
                    ConnectionData session = BrariZoSession.Current;
                    // The session carries the command into ProcessCommand and brings the outcome
                    // back in CurrentResponse, so the command and its article must be set before
                    // the call.
                    session.CurrentCommand = new CommandData("POST");
                    session.CurrentCommand.PostedArticle = article;

                    CoreService.Current.ProcessCommand(session);
                    // Any response other than ArticlePosted becomes a 400 that carries the core's
                    // own response line; on success the status code is left untouched.
                    if(session.CurrentResponse.ResponseCode != ResponseCode.ArticlePosted) {
                        context.Response.StatusCode = 400;
                        context.Response.StatusDescription = session.CurrentResponse.ResponseLine;
                    }
                }
                catch(Exception) {
                    // Load, deserialization and posting failures all end here with the same
                    // generic description.
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "Incorrectly formatted entry";
                }
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Concatenates the bytes of every child node. Text nodes are always taken as UTF-8 text
        /// whatever the mode, and comments are dropped. Any other node is decoded by mode: base64
        /// gives raw bytes, escaped HTML-decodes the node's value, and xml keeps its markup.
        /// </summary>
        private static byte[] DecodeBodyPart(contentType content) {
            ArrayList bytes = new ArrayList();

            foreach(XmlNode node in content.Any) {
                switch(node.NodeType) {
                    case XmlNodeType.Text:
                        bytes.AddRange(Encoding.UTF8.GetBytes(((XmlText)node).Data));
                        break;
                    case XmlNodeType.Comment:
                        break;
                    default:
                        switch(content.mode) {
                            case contentTypeMode.base64:
                                bytes.AddRange(Convert.FromBase64String(node.Value));
                                break;
                            case contentTypeMode.escaped:
                                bytes.AddRange(Encoding.UTF8.GetBytes(HttpUtility.HtmlDecode(node.Value)));
                                break;
                            case contentTypeMode.xml:
                                bytes.AddRange(Encoding.UTF8.GetBytes(node.OuterXml));
                                break;
                        }
                        break;
                }
            }

            // The ArrayList holds boxed bytes, so ToArray with typeof(byte) unboxes them into a
            // plain byte array.
            return (byte[])bytes.ToArray(typeof(byte));
        }
        private static byte[] DecodeBodyPart(string content) {
            return System.Text.Encoding.UTF8.GetBytes(content);
        }

        /// <summary>
        /// Builds one MIME part for a multipart body: a Content-Type line, a base64 transfer line
        /// and a blank line, followed by the decoded content re-encoded as base64.
        /// </summary>
        private static string GetBodyPart(contentType content) {
            // A bare type such as "html" becomes "text/html"; bare "text" becomes text/plain and
            // bare "xhtml" text/html.
            string msg = String.Format("Content-Type: {0}{1}{2}", (content.type.IndexOf("/") == -1 ? "text/" : String.Empty), (content.type == "text" ? "plain" : (content.type == "xhtml" ? "html" : content.type)), "\r\n");
            msg += "Transfer-Encoding: base64\r\n\r\n";

            string encoded = Convert.ToBase64String(Atom1.DecodeBodyPart(content));
            // Breaks the base64 text into 72-character lines, so 150 characters become 72, 72 and
            // 6. A last line of exactly 72 gets no trailing line break, because Parse adds the
            // separator after each part.
            while(encoded.Length > 72) {
                msg += encoded.Substring(0, 72);
                msg += "\r\n";
                encoded = encoded.Substring(72);
            }

            msg += encoded;

            return msg;
        }

        #endregion

        #region Protected Instance Methods

        /// <summary>
        /// Initializes the header of the feed.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> for the request.</param>
        /// <param name="writer">The XML writer to output to.</param>
        /// <param name="range">The range of articles output in the feed.</param>
        protected override void InitializeFeedHeader(HttpContext context, XmlWriter writer, ArticleRange range) {
            // Output header
            writer.WriteStartElement("feed", ATOM_NS);

            // Create links
            string link = (HostHelper.GetProtocolAndHost() + "/" + HttpUtility.UrlEncode(range.Newsgroup.Name));
            
            // The group URL is both the feed id and its alternate link: the host followed by a
            // slash and the URL-encoded group name.
            writer.WriteElementString("id", ATOM_NS, link);
            string title;
            BloggingSettings settings = (BloggingSettings)CoreService.Current.GetModuleSettings(typeof(BloggingModule));
            // The settings choose where the title comes from; any value other than Name or
            // FriendlyName falls back to the description.
            switch(settings.TitleType) {
                case BlogTitleType.Name:
                    title = range.Newsgroup.Name;
                    break;
                case BlogTitleType.FriendlyName:
                    title = range.Newsgroup.FriendlyName;
                    break;
                default:
                    title = range.Newsgroup.Description;
                    break;
            }
            writer.WriteElementString("title", ATOM_NS, title);

            writer.WriteStartElement("link", ATOM_NS);
            writer.WriteAttributeString("rel", "alternate");
            writer.WriteAttributeString("href", link);
            writer.WriteAttributeString("type", "text/html");
            writer.WriteEndElement();

            writer.WriteStartElement("link", ATOM_NS);
            writer.WriteAttributeString("rel", "self");
            // The self link repeats the request URL as received, query string included, on the
            // current host.
            writer.WriteAttributeString("href", HostHelper.GetProtocolAndHost() + context.Request.RawUrl);
            writer.WriteAttributeString("type", "application/atom+xml");
            writer.WriteEndElement();

            // The sortable format plus Z gives a UTC stamp shaped yyyy-MM-ddTHH:mm:ssZ; it records
            // when the feed was generated, not when any article is dated.
            writer.WriteElementString("updated", ATOM_NS, DateTime.UtcNow.ToString("s") + "Z");

            // The feed element is still open here; FinalizeFeed closes it after the entries.
            AddGenerator(writer);
        }

        /// <summary>
        /// Initializes the header of the feed.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> for the request.</param>
        /// <param name="writer">The XML writer to output to.</param>
        /// <param name="newsgroups">The newsgroup collection being output in the feed.</param>
        protected override void InitializeFeedHeader(HttpContext context, XmlWriter writer, Newsgroup[] newsgroups) {
            // Output header
            writer.WriteStartElement("feed", ATOM_NS);

            // Create links
            string link = (HostHelper.GetProtocolAndHost() + "/");

            writer.WriteElementString("id", ATOM_NS, link);
            // Only a single-group search names its group; zero or several groups get the generic
            // title.
            if(newsgroups.Length == 1) {
                string title;
                BloggingSettings settings = (BloggingSettings)CoreService.Current.GetModuleSettings(typeof(BloggingModule));
                switch(settings.TitleType) {
                    case BlogTitleType.Name:
                        title = newsgroups[0].Name;
                        break;
                    case BlogTitleType.FriendlyName:
                        title = newsgroups[0].FriendlyName;
                        break;
                    default:
                        title = newsgroups[0].Description;
                        break;
                }
                writer.WriteElementString("title", ATOM_NS, "Searching " + title);
            }
            else {
                writer.WriteElementString("title", ATOM_NS, "Searching all newsgroups");
            }

            writer.WriteStartElement("link", ATOM_NS);
            writer.WriteAttributeString("rel", "alternate");
            writer.WriteAttributeString("href", link);
            writer.WriteAttributeString("type", "text/html");
            writer.WriteEndElement();

            writer.WriteStartElement("link", ATOM_NS);
            writer.WriteAttributeString("rel", "self");
            writer.WriteAttributeString("href", HostHelper.GetProtocolAndHost() + context.Request.RawUrl);
            writer.WriteAttributeString("type", "application/atom+xml");
            writer.WriteEndElement();

            writer.WriteElementString("updated", ATOM_NS, DateTime.UtcNow.ToString("s") + "Z");

            AddGenerator(writer);
        }

        /// <summary>
        /// Finalizes the feed.
        /// </summary>
        /// <param name="writer">The XML writer to output to.</param>
        protected override void FinalizeFeed(XmlWriter writer) {
            // Closes the feed element opened by either InitializeFeedHeader overload; Serialize
            // closes each entry itself.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Adds an item to the feed.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> for the request.</param>
        /// <param name="writer">The XML writer to output to.</param>
        /// <param name="article">The article element to add to the feed.</param>
        /// <param name="range">The range of articles to output to the feed.</param>
        /// <param name="index">The index of the current item.</param>
        protected override void AddFeedItem(HttpContext context, XmlWriter writer, NewsArticle article, ArticleRange range, int index) {
            // Feed items are existing messages, so they get an id and an updated date but no
            // generator; a null range passes a null newsgroup.
            Atom1.Serialize(article, (range != null ? range.Newsgroup.Name : null), index, true, HostHelper.GetProtocolAndHost(), writer);
        }

        #endregion

        #region Protected Instance Properties

        /// <summary>
        /// Gets the MIME type for the Atom 1.0 format.
        /// </summary>
        /// <value>The MIME type.</value>
        protected override string MimeType {
            // The base class sends this type only when UseCorrectMimeType is set and sends
            // text/xml otherwise.
            get { return "application/atom+xml"; }
        }

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// Writes one complete entry element. existingMessage true adds id and updated for feed
        /// items, while false omits them and adds a generator instead. A null host drops the
        /// alternate link and leaves the link string empty.
        /// </summary>
        internal static void Serialize(NewsArticle article, string newsgroup, int index, bool existingMessage, string host, XmlWriter writer) {
            string htmlBody = article.ClientArticle.Html;
            if(htmlBody == null || htmlBody == String.Empty) {
                // Articles with no HTML body show their plain text HTML-encoded inside pre, so
                // markup characters in the text display literally.
                htmlBody = "<pre>" + HttpUtility.HtmlEncode(article.ClientArticle.Text) + "</pre>";
            }
            
            string link = String.Empty;
            if(host != null) {
                // For example, host h, group comp.test, index 5 and subject Hi there give
                // h/comp.test/5/Hi+there.html, because UrlEncode turns spaces into plus signs.
                link = String.Format("{0}/{1}/{2}/{3}.html", host, HttpUtility.UrlEncode(newsgroup), index, HttpUtility.UrlEncode(article.ClientArticle.Subject));
            }

            writer.WriteStartElement("entry", ATOM_NS);
            writer.WriteStartElement("title", ATOM_NS);
            writer.WriteAttributeString("type", "text");
            writer.WriteString(article.ClientArticle.Subject);
            writer.WriteEndElement();
            if(host != null) {
                writer.WriteStartElement("link", ATOM_NS);
                writer.WriteAttributeString("rel", "alternate");
                writer.WriteAttributeString("href", link);
                writer.WriteAttributeString("type", "text/html");
                writer.WriteEndElement();
            }
            if(existingMessage) {
                // The id reuses the article's page link, so with a null host it is empty.
                writer.WriteElementString("id", ATOM_NS, link);
            }
            // Published, and for existing messages updated, both use the article's one date
            // converted to UTC in the same Z-suffixed format.
            writer.WriteElementString("published", ATOM_NS, article.ClientArticle.Date.UtcDateTime.ToString("s") + "Z");
            if(existingMessage) {
                writer.WriteElementString("updated", ATOM_NS, article.ClientArticle.Date.UtcDateTime.ToString("s") + "Z");
            }

            writer.WriteStartElement("author", ATOM_NS);
            writer.WriteElementString("name", ATOM_NS, article.ClientArticle.FromName);
            // Only the email element is optional here.
            if(article.ClientArticle.FromEMail != null) {
                writer.WriteElementString("email", ATOM_NS, article.ClientArticle.FromEMail);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("content", ATOM_NS);
            writer.WriteAttributeString("type", "html");
            // WriteString escapes the markup, which gives the escaped-HTML form that type html
            // declares.
            writer.WriteString(htmlBody);
            writer.WriteEndElement();

            if(!existingMessage) {
                AddGenerator(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Turns an entry element into a NewsArticle for the given group. The entry's own author
        /// takes precedence over defaultAuthor, and an exception is thrown when neither exists. One
        /// content element becomes the body directly, while several become a multipart/alternative
        /// body.
        /// </summary>
        internal static NewsArticle Parse(XmlNode atom, string newsgroup, authorType defaultAuthor) {
            // Deserialize node
            XmlSerializer serializer = new XmlSerializer(typeof(entryType));
            XmlReader reader = new XmlNodeReader(atom);
            // Deserialization failures propagate to the caller; ProcessRequest turns them into a
            // 400.
            entryType entry = (entryType)serializer.Deserialize(reader);

            // Write message
            authorType author = defaultAuthor;
            if(entry.author != null) {
                author = entry.author;
            }

            if(author == null) {
                throw new ArgumentException("No author defined", "defaultAuthor");
            }

            // Through the core: a web site's domain holds no cache of its own.
            NewsArticle article = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer);
            // Builds a quoted display name followed by the email in angle brackets, then escapes
            // the result for use in a message header.
            article.From = MessageEncoder.EscapeHeader(String.Format("\"{0}\" <{1}>", author.name, author.email), false);
            // The title is decoded by the same mode rules as content, then read back as UTF-8 text
            // for the subject.
            article.Subject = MessageEncoder.EscapeHeader(System.Text.Encoding.UTF8.GetString(Atom1.DecodeBodyPart(entry.title)), false);
            article.MessageID = BloggingParser.GetMessageID(entry.id);
            article.Newsgroups = newsgroup;
            article.Date = new LANNEVEL.Common.Net.DateTimeTZ(entry.updated, LANNEVEL.Common.Net.DateTimeTZSpecification.Default).ToString();
            if(entry.generator != null) {
                article.SetHeaderValue("X-Newsreader", String.Format("{0} {1} ({2})", entry.generator.Value, entry.generator.version, entry.generator.uri));
            }

            // Exactly one content element means a single-part body; any other count takes the
            // multipart branch.
            if(entry.content.Length == 1) {
                // Simple content
                article.Body = System.Text.Encoding.UTF8.GetString(DecodeBodyPart(entry.content[0]));

                // XHTML is labelled text/html, bare "text" becomes text/plain, bare "xhtml"
                // becomes text/html, and any other bare subtype gets a "text/" prefix.
                if(entry.content[0].type == "application/xhtml+xml") {
                    article.SetHeaderValue("Content-Type", "text/html; charset=utf-8");
                }
                else if(entry.content[0].type.IndexOf("/") != -1) {
                    // A full media type keeps its value with a charset added, so text/plain
                    // becomes text/plain; charset=utf-8.
                    article.SetHeaderValue("Content-Type", entry.content[0].type + "; charset=utf-8");
                }
                else {
                    string subtype = (entry.content[0].type == "text" ? "plain" : (entry.content[0].type == "xhtml" ? "html" : entry.content[0].type));
                    article.SetHeaderValue("Content-Type", "text/" + subtype + "; charset=utf-8");
                }
            }
            else {
                // Complex content
                ArrayList body = new ArrayList();

                foreach(contentType content in entry.content) {
                    body.Add(Atom1.GetBodyPart(content));
                }

                // Build
                Guid boundary = Guid.NewGuid();
                article.SetHeaderValue("Content-Type", "multipart/alternative; boundary=" + boundary.ToString());
                article.Body = String.Empty;
                foreach(string part in body) {
                    // Each part is framed as --boundary, CRLF, the part, then a blank line; the
                    // closing --boundary-- delimiter follows the last part.
                    article.Body += "--" + boundary.ToString() + "\r\n" + part + "\r\n\r\n";
                }
                article.Body += "--" + boundary.ToString() + "--";
            }

            return article;
        }

        /// <summary>
        /// Writes a generator element naming BrariZo with a fixed uri attribute; both feed headers
        /// use it, and so do entries that are not existing messages.
        /// </summary>
        private static void AddGenerator(XmlWriter writer) {
            writer.WriteStartElement("generator", Atom1.ATOM_NS);
            writer.WriteAttributeString("uri", "http://www.newsgenerator.example");
            writer.WriteString("BrariZo");
            writer.WriteEndElement();
        }

        #endregion
    }
}
