/*
 * Gives dictionary-style access to the articles of one virtual server. Each lookup loads the
 * article through NewsArticle.Load, with no caching. The save, delete and flush notifications have
 * empty bodies.
 */
namespace LANNEVEL.BrariZo.Common
{
    using System;

    using LANNEVEL.Common.Collections;
    using LANNEVEL.Common.Net;

    public class ServerNewsArticleCache : MarshalByRefObject
	{
        private VirtualServer _oServer;

        internal ServerNewsArticleCache(VirtualServer server)
        {
            _oServer = server;
        }

        /// <summary>
        /// Each access loads again, so two reads of the same id return separately loaded objects.
        /// </summary>
        public NewsArticle this[string id]
        {
            get
            {
                NewsArticle oArticle = NewsArticle.Load(_oServer, id);
                return oArticle;
            }
        }

        internal void ArticleSaved(NewsArticle article)
        {
        }

        public void ArticleDeleted(string id)
        {
        }

        internal void Flush()
        {
        }
    }
}
