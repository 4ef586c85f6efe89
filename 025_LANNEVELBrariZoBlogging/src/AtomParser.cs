/*
 * Parses Atom 0.3 feeds in the purl.org namespace for a pull feed. The constructor binds the atom
 * prefix and reads the feed-level author once, and ItemPath names the entry nodes. ParseItem
 * converts one entry with that author as the fallback. A failed entry is logged with the feed name
 * and yields null rather than an exception.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Security.Cryptography;
using LANNEVEL.Common;
using LANNEVEL.Common.Net;
using LANNEVEL.BrariZo.Common;
using a1 = LANNEVEL.BrariZo.Blogging.Atom;

namespace LANNEVEL.BrariZo.Blogging {
	internal class AtomParser: BloggingParser {
		a1.authorType _oDefaultAuthor;

		public AtomParser(PullFeed feed, XmlDocument document): base(feed, document) {
			// The prefix must be registered before the XPath queries below use atom:.
			Namespaces.AddNamespace("atom", "http://purl.org/atom/ns#");
			XmlNode oAuthor = document.SelectSingleNode("/atom:feed/atom:author", Namespaces);
			if (oAuthor != null) {
				_oDefaultAuthor = new a1.authorType();
				XmlNode oName = oAuthor.SelectSingleNode("atom:name", Namespaces);
				if (oName != null) {
					_oDefaultAuthor.name = oName.InnerText;
				}
				// Atom 0.3 author links are read from url, not uri.
				XmlNode oUrl = oAuthor.SelectSingleNode("atom:url", Namespaces);
				if (oUrl != null) {
					_oDefaultAuthor.url = oUrl.InnerText;
				}
				XmlNode oEmail = oAuthor.SelectSingleNode("atom:email", Namespaces);
				if (oEmail != null) {
					_oDefaultAuthor.email = oEmail.InnerText;
				}
			}
		}

		protected override string ItemPath {
			get { return "/atom:feed/atom:entry"; }
		}

		protected override NewsArticle ParseItem(XmlNode node) {
			try {
				return Atom.Atom.Parse(node, Feed.BlogFeed.Newsgroup, _oDefaultAuthor);
			} catch (Exception ex) {
				CoreService.Current.LogError(string.Format("Error retrieving blog posts from {0} - {1}", Feed.BlogFeed.Name, ex.Message), EventLogEntryType.Error, FailureTypes.BlogError, FailureCategories.General);
			}
			return null;
		}
	}
}
