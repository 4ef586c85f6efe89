/*
 * Pushes a single article to a remote Atom 0.3 endpoint. It serializes the article as an entry
 * through Atom.Serialize, authenticates with a WSSE UsernameToken built from the feed's password,
 * and POSTs the XML. The id in the returned entry replaces the article's Message-ID, and failures
 * while reading the reply are logged rather than thrown.
 */
using System;
using System.Text;
using System.IO;
using System.Web;
using System.Xml;
using System.Net;
using System.Security.Cryptography;
using LANNEVEL.BrariZo.Blogging.Atom;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Blogging
{
	public class AtomClient
	{
		#region Fields

		/// <summary>
		/// One SHA-1 instance is shared by all calls; hash objects are not safe for concurrent use,
		/// so ComputeHash runs under a lock.
		/// </summary>
		private static SHA1 _oSHA1;

		#endregion

		#region Constructor

		static AtomClient()
		{
			_oSHA1 = new SHA1CryptoServiceProvider();
		}

		#endregion

		public static void SendArticle(PushFeed feed, NewsArticle article)
		{
			byte[] data;
			using(MemoryStream mstream = new MemoryStream())
			{
				using(XmlWriter writer = new XmlTextWriter(mstream, Encoding.UTF8))
				{
					// Article number in the feed's group, or -1 if the article is not linked
					// there. Serialize gets a null host, so no entry link is written.
					int sentindex = -1;
					foreach(NewsArticleNewsgroupLink link in article.LinkedNewsgroups)
					{
						if(link.Newsgroup.Name == feed.BlogFeed.Newsgroup)
						{
							sentindex = link.ID;
							break;
						}
					}
					LANNEVEL.BrariZo.Blogging.Atom.Atom.Serialize(article, feed.BlogFeed.Newsgroup, sentindex, false, null, writer);
				}
				data = mstream.ToArray();
			}

			Guid g = Guid.NewGuid();
			string nonce = g.ToString();

			DateTime now = DateTime.UtcNow;
			string created = now.ToString("s") + "Z";

			// PasswordDigest is Base64(SHA-1(nonce + created + password)) over the GUID text. The
			// header then carries the nonce as base64 of that same text.
			string combined =  nonce + created + feed.Password;
			byte[] bcombined = Encoding.UTF8.GetBytes(combined);
			lock(_oSHA1)
			{
				bcombined = _oSHA1.ComputeHash(bcombined);
			}
			combined = Convert.ToBase64String(bcombined);
			nonce =  Convert.ToBase64String(Encoding.UTF8.GetBytes(nonce));

			WebRequest request = feed.GetRequest();
			request.Headers["Authorization"] = "WSSE profile=\"UsernameToken\"";
			request.Headers["X-WSSE"] = string.Format("UsernameToken Username=\"{0}\", PasswordDigest=\"{1}\", Nonce=\"{2}\", Created=\"{3}\"",
				feed.Username, combined, nonce, created);


			request.Method = "POST";
			request.ContentLength = data.Length;
			request.ContentType = "application/atom+xml";

			// Errors while writing the request body happen outside the try below and reach the
			// caller.
			using(Stream sendstream = request.GetRequestStream())
				sendstream.Write(data, 0, data.Length);

			try
			{
				using(WebResponse response = request.GetResponse())
				{
					using(Stream recvstream = response.GetResponseStream())
					{
						XmlDocument doc = new XmlDocument();
						doc.XmlResolver = null;
						doc.Load(recvstream);
						XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
						nsmgr.AddNamespace("a", doc.DocumentElement.NamespaceURI);
						// The root's namespace is bound to prefix a, so the id is found in
						// whatever namespace the server answers. A reply without an id throws, and
						// the general catch logs it.
						article.MessageID = BloggingParser.GetMessageID(doc.SelectSingleNode("/a:entry/a:id", nsmgr).InnerText);
					}
				}
			}
			catch(WebException ex)
			{
				HttpWebResponse errorResponse = ex.Response as HttpWebResponse;
				if(errorResponse != null)
					CoreService.Current.LogError(string.Format("Error sending blog post to {0} - {1} {2}", feed.BlogFeed.Name, errorResponse.StatusCode, errorResponse.StatusDescription), System.Diagnostics.EventLogEntryType.Error, FailureTypes.BloggingFailures, FailureCategories.FeedErrors);
				else
					CoreService.Current.LogError(string.Format("Error sending blog post to {0} - {1}", feed.BlogFeed.Name, ex.Message), System.Diagnostics.EventLogEntryType.Error, FailureTypes.BloggingFailures, FailureCategories.FeedErrors);
			}
			catch(Exception ex)
			{
				CoreService.Current.LogError(string.Format("Error sending blog post to {0} - {1}", feed.BlogFeed.Name, ex.Message), System.Diagnostics.EventLogEntryType.Error, FailureTypes.BloggingFailures, FailureCategories.FeedErrors);
			}
		}
	}
}
