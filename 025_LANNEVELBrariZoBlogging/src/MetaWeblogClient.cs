/*
 * Declares a static send method for a push feed and an article, with an empty body.
 */
using CookComputing.XmlRpc;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging {
	public class MetaWeblogClient {
		public static void SendArticle(PushFeed feed, NewsArticle article) {
		}
	}
}
