/*
 * Parses Atom 1.0 feeds for a pull feed. The constructor binds the atom prefix and reads the
 * feed-level author once, ItemPath names the entry nodes, and ParseItem turns one entry into a
 * news article. The feed author is passed to every entry parse as a fallback. A failed entry is
 * logged and yields null instead of throwing.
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
using a1 = LANNEVEL.BrariZo.Blogging.Atom1;

namespace LANNEVEL.BrariZo.Blogging {
	internal class Atom1Parser: BloggingParser {
		/// <summary>
		/// Author taken from the feed element, or null when the feed has none.
		/// </summary>
		a1.authorType _oDefaultAuthor;

		public Atom1Parser(PullFeed feed, XmlDocument document): base(feed, document) {
			// The prefix must be registered before any XPath below uses atom:, or those queries
			// throw.
			Namespaces.AddNamespace("atom", "http://www.w3.org/2005/Atom");
			XmlNode oAuthor = document.SelectSingleNode("/atom:feed/atom:author", Namespaces);
			if (oAuthor != null) {
				_oDefaultAuthor = new a1.authorType();
				XmlNode oName = oAuthor.SelectSingleNode("atom:name", Namespaces);
				if (oName != null) {
					_oDefaultAuthor.name = oName.InnerText;
				}
				XmlNode oUri = oAuthor.SelectSingleNode("atom:uri", Namespaces);
				if (oUri != null) {
					_oDefaultAuthor.uri = oUri.InnerText;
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

		/// <summary>
		/// Any exception from the entry parse is logged with the feed name and message, and the
		/// entry then comes back as null.
		/// </summary>
		protected override NewsArticle ParseItem(XmlNode node) {
			try {
				return Atom1.Atom1.Parse(node, Feed.BlogFeed.Newsgroup, _oDefaultAuthor);
			} catch (Exception ex) {
				CoreService.Current.LogError(string.Format("Error retrieving blog posts from {0} - {1}", Feed.BlogFeed.Name, ex.Message), EventLogEntryType.Error, FailureTypes.BlogError, FailureCategories.General);
			}
			return null;
		}
	}
}
