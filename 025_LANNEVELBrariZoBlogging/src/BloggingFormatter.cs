namespace LANNEVEL.BrariZo.Blogging {
    using System;
    using System.Web;
    using System.Xml;

    using LANNEVEL.BrariZo.Common;
    using LANNEVEL.BrariZo.Web;

    /// <summary>
    /// Provides functionality for a blogging formatter.
    /// </summary>
    public abstract class BloggingFormatter : IHttpHandler {
        #region Public Instance Methods

        /// <summary>
        /// Process the request.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> for the request.</param>
        public virtual void ProcessRequest(HttpContext context) {
            string fullPath = context.Request.Url.AbsolutePath;
            // The group name is everything after the second slash, so "/atom/comp.lang.misc" gives
            // "comp.lang.misc". With no second slash, IndexOf returns -1 and the whole path,
            // leading slash included, is used.
            string newsgroup = fullPath.Substring(fullPath.IndexOf('/', 1) + 1);

            // Load newsgroup
            ConnectionData session = BrariZoSession.Current;
            // The group is selected through the GROUP command, so the command's own access rules
            // apply. CurrentGroup is read only after a GroupSelected response.
            session.CurrentCommand = new CommandData(String.Format("GROUP {0}", newsgroup));
            CoreService.Current.ProcessCommand(session);

            if(session.CurrentResponse.ResponseCode != ResponseCode.GroupSelected) {
                // Only Unauthorized maps to 401; every other failure to select the group becomes
                // 500.
                context.Response.StatusCode = (session.CurrentResponse.ResponseCode == ResponseCode.AuthRequired ? 401 : 500);
                return;
            }

            Newsgroup group = session.CurrentGroup;
            int startIndex = group.FirstMessageID;
            int endIndex = group.LastMessageID;

            // Find out which articles to display
            string noneMatchHeader = context.Request.Headers["If-None-Match"];
            // The ETag is the last article number. A client sending "120" gets only articles after
            // 120, or 304 when none are newer. A value that does not parse as an int, including a
            // quoted ETag, falls back to the whole range.
            if(noneMatchHeader != null) {
                try {
                    startIndex = (int.Parse(noneMatchHeader) + 1);
                    if(startIndex > endIndex) {
                        context.Response.StatusCode = 304;
                        return;
                    }
                }
                catch(FormatException) {
                }
            }

            // Initiate module-level settings
            BloggingSettings settings = (BloggingSettings)CoreService.Current.GetModuleSettings(typeof(BloggingModule));
            if(settings.MaxArticles > 0) {
                // The cap applies after the If-None-Match start, so both limits hold. With last
                // article 500 and MaxArticles 20, the start is at least 481. A value of zero or
                // less means no cap.
                startIndex = Math.Max(startIndex, endIndex - settings.MaxArticles + 1);
            }

            // Initiate caching
            context.Response.Cache.SetETag(endIndex.ToString());
            // Cached copies are kept apart per If-None-Match value, because the body depends on
            // it.
            context.Response.Cache.VaryByHeaders["If-None-Match"] = true;

            // Create an article range to work with
            ArticleRange range = new ArticleRange(group, startIndex, endIndex);
            
            // Output the feed
            context.Response.StatusCode = 200;
            if(settings.UseCorrectMimeType) {
                context.Response.ContentType = this.MimeType;
            }
            else {
                context.Response.ContentType = "text/xml";
            }

            // Disposing the writer closes the response stream, so nothing may be written after
            // this block.
            using(XmlWriter writer = new XmlTextWriter(context.Response.OutputStream, System.Text.Encoding.UTF8)) {
                // Output header
                this.InitializeFeedHeader(context, writer, range);

                // Numbers that cannot be retrieved are skipped silently, so a feed can hold fewer
                // entries than the range spans.
                for(int articleIndex = range.StartIndex; articleIndex <= range.EndIndex; articleIndex++) {
                    // Load article
                    session.CurrentCommand = new CommandData(String.Format("ARTICLE {0}", articleIndex));
                    CoreService.Current.ProcessCommand(session);
                    if(session.CurrentResponse.ResponseCode == ResponseCode.ArticleRetrieved) {
                        // Output entry
                        this.AddFeedItem(context, writer, session.CurrentResponse.RetrievedArticle, range, articleIndex);
                    }
                }

                // Finalize output
                this.FinalizeFeed(writer);
            }
        }

        #endregion

        #region Protected Abstract Methods

        /// <summary>
        /// Finalizes the feed.
        /// </summary>
        /// <param name="writer">The XML writer to output to.</param>
        protected abstract void FinalizeFeed(XmlWriter writer);

        /// <summary>
        /// Gets the MIME type of the blogging format.
        /// </summary>
        /// <value>The MIME type.</value>
        protected abstract string MimeType { get; }

        /// <summary>
        /// Initializes the header of the feed.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> for the request.</param>
        /// <param name="writer">The XML writer to output to.</param>
        /// <param name="range">The range of articles output in the feed.</param>
        protected abstract void InitializeFeedHeader(HttpContext context, XmlWriter writer, ArticleRange range);

        /// <summary>
        /// Initializes the header of the feed.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> for the request.</param>
        /// <param name="writer">The XML writer to output to.</param>
        /// <param name="newsgroups">The newsgroup collection being output in the feed.</param>
        protected abstract void InitializeFeedHeader(HttpContext context, XmlWriter writer, Newsgroup[] newsgroups);

        /// <summary>
        /// Adds an item to the feed.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext"/> for the request.</param>
        /// <param name="writer">The XML writer to output to.</param>
        /// <param name="article">The article element to add to the feed.</param>
        /// <param name="range">The range of articles to output to the feed.</param>
        /// <param name="index">The index of the current item.</param>
        protected abstract void AddFeedItem(HttpContext context, XmlWriter writer, NewsArticle article, ArticleRange range, int index);

        #endregion

        #region Public Instance Properties

        /// <summary>
        /// Gets whether the blogging formatter is reusable or not.
        /// </summary>
        /// <value>True if the blogging formatter is reusable; false otherwise.</value>
        public bool IsReusable {
            // Reusable because the handler keeps no per-request state in fields.
            get { return true; }
        }

        #endregion
    }
}
