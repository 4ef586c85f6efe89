/*
 * Posts an article to a remote blog through the XML-RPC blogger.newPost call, logging faults and
 * other errors instead of throwing them.
 */
using System;

using CookComputing.XmlRpc;
using System.Diagnostics;
using LANNEVEL.BrariZo.Common;
using System.Net;

namespace LANNEVEL.BrariZo.Blogging
{
	public class BloggerClient
	{
		public static void SendArticle(PushFeed feed, NewsArticle article)
		{
			BloggerProxy client = new BloggerProxy(feed.Url);
			// HTTP credentials come from the BlogFeed's account. The PushFeed's own username and
			// password are sent separately as call arguments.
			if(feed.BlogFeed.Username != null && feed.BlogFeed.Username != string.Empty)
				client.Credentials = new NetworkCredential(feed.BlogFeed.Username, feed.BlogFeed.Password);

			try
			{
				client.NewPost(string.Empty, feed.BlogID, feed.Username, feed.Password, article.Body, article.Subject, true);
			}
			catch(XmlRpcFaultException ex)
			{
				CoreService.Current.LogError(string.Format("Error sending blog post to {0} - {1}", feed.BlogFeed.Name, ex.FaultString), EventLogEntryType.Error, FailureTypes.BloggingFailures, FailureCategories.FeedErrors);
			}
			catch(Exception ex)
			{
				CoreService.Current.LogError(string.Format("Error sending blog post to {0} - {1}", feed.BlogFeed.Name, ex.Message), EventLogEntryType.Error, FailureTypes.BloggingFailures, FailureCategories.FeedErrors);
			}
		}

		/// <summary>
		/// XML-RPC proxy; NewPost goes out under the wire name given in its XmlRpcMethod attribute.
		/// </summary>
		private class BloggerProxy : XmlRpcClientProtocol
		{
			internal BloggerProxy(string url)
			{
				Url = url;
			}

			[XmlRpcMethod("blogger.newPost")]
			public string NewPost(
				string appkey, string blogid, string username,
				string password, string title, string content,
				bool publish)
			{
				return (string)Invoke("NewPost", new object[]{appkey, blogid, username, password, title, content, publish});
			}

		}
	}
}
