/*
 * Edits or creates a blog feed that pulls posts from a URL and can push them to a blog, linking it
 * to a newsgroup pattern. Page_Load fills the form on first load, and saveButton_Click writes the
 * form back through BloggingService. It also adds the newsgroup to the core cache and then returns
 * to the feed list. A client callback can auto-configure the form: RaiseCallbackEvent stores the
 * URL and credentials in fields, then GetCallbackResult fetches that feed and reports its format,
 * title and refresh interval.
 */
using System;
using System.Net;
using System.Text;
using System.Xml;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Blogging;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.CoreCommands;

public partial class Blogging_EditFeed : Page, ICallbackEventHandler
{
	/// <summary>
	/// Set by RaiseCallbackEvent and read by GetCallbackResult within the same callback request;
	/// they hold nothing between requests.
	/// </summary>
	string _strAutoConfigureUrl;
	string _strAutoConfigureUsername;
	string _strAutoConfigurePassword;

	/// <summary>
	/// Edit mode is chosen by a non-empty "id" query value.
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		Title = @"Add Feed";
		string editFeedID = Request[@"id"];

		BloggingService bloggingService = new BloggingService();

		// Populate our BlogFeed object with defaults or existing values from the database
		BlogFeed blogFeed = new BlogFeed();

		// Postbacks skip this block so that values the user typed are not overwritten by the
		// stored feed.
		if (!Page.IsPostBack)
		{
			// The drop-downs list the enum member names, which is why SelectedValue is set and
			// later parsed by name.
			PullFormatDropDownList.DataSource = Enum.GetValues(typeof(BlogFeedFormat));
			PullFormatDropDownList.DataBind();

			PushFormatDropDownList.DataSource = Enum.GetValues(typeof(BlogFeedAPI));
			PushFormatDropDownList.DataBind();

			if (!string.IsNullOrEmpty(editFeedID))
			{
				try
				{
					Guid feedGuid = new Guid(editFeedID);
					blogFeed = bloggingService.GetFeedDetails(feedGuid);

					Title = @"Edit Feed";

					NameTextBox.Text = blogFeed.Name;
					NewsgroupSelector.Wildmat = blogFeed.Newsgroup;
					PullUrlTextBox.Text = blogFeed.PullUrl;
					PullUsernameTextBox.Text = blogFeed.PullUsername;
					PullFormatDropDownList.SelectedValue = blogFeed.PullFormat.ToString();
					IntervalTextBox.Text = blogFeed.Interval.ToString();
					UseTTLCheckBox.Checked = blogFeed.UseTTL;
					PushUrlTextBox.Text = blogFeed.PushUrl;
					PushFormatDropDownList.SelectedValue = blogFeed.PushFormat.ToString();
					BlogIDTextBox.Text = blogFeed.BlogID;
					// The password boxes are left empty; saveButton_Click keeps the stored
					// passwords while they stay blank.
					PushUsernameTextBox.Text = blogFeed.PushUsername;
				}
				catch (FormatException)
				{
					// An id that is not a valid Guid sends the user back to the feed list.
					Response.Redirect(ResolveClientUrl(@"~/Blogging/FeedList.aspx"), true);
				}
			}
		}
	}

	#region ICallbackEventHandler members

	/// <summary>
	/// Returns "format\ntitle\ninterval", with any newlines stripped from the format and title so
	/// the client can split on them.
	/// </summary>
	string ICallbackEventHandler.GetCallbackResult()
	{
		// Note: MSIE seems to need cookies in order to make this auto-configure call work
		WebRequest webRequest = WebRequest.Create(_strAutoConfigureUrl);
		// Uses the proxy configured for the core module.
		webRequest.Proxy = ((CommonSettings)CoreService.Current.GetModuleSettings(typeof(CoreCommands))).Proxy;

		if (!string.IsNullOrEmpty(_strAutoConfigureUsername))
		{
			// Credentials are attached only when a username was supplied; the password may be
			// empty.
			webRequest.PreAuthenticate = true;
			webRequest.Credentials = new NetworkCredential(_strAutoConfigureUsername, _strAutoConfigurePassword);
		}

		using (WebResponse webResponse = webRequest.GetResponse())
		{
			using (System.IO.Stream urlStream = webResponse.GetResponseStream())
			{
				XmlDocument document = new XmlDocument();
				// External entities and DTDs in the fetched document are not resolved.
				document.XmlResolver = null;
				
				// If the response dictates an encoding, use it for decoding the stream
				string strContentType = LANNEVEL.Common.MIME.Message.DecodeCharset(webResponse.ContentType);
				Encoding contentEncoding = null;
				
				if (strContentType != null && strContentType != string.Empty)
				{
					// An unknown charset name is ignored, leaving contentEncoding null so the
					// parser detects the encoding itself.
					try { contentEncoding = Encoding.GetEncoding(strContentType); } catch {}
				}

				if (contentEncoding == null)
				{
					document.Load(urlStream);
				}
				else
				{
					// Forces the charset from the Content-Type header onto the parser instead of
					// relying on the XML declaration.
					XmlParserContext context = new XmlParserContext(null, null, "", XmlSpace.Default, contentEncoding);
					XmlTextReader reader = new XmlTextReader(urlStream, XmlNodeType.Document, context);
					reader.XmlResolver = null;

					document.Load(reader);
				}

				XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);

				namespaceManager.AddNamespace(@"atom", @"http://purl.org/atom/ns#");
				namespaceManager.AddNamespace(@"atom1", @"http://www.w3.org/2005/Atom");
				namespaceManager.AddNamespace(@"rss", @"http://purl.org/rss/1.0/");
				namespaceManager.AddNamespace(@"rdf", @"http://www.w3.org/1999/02/22-rdf-syntax-ns#");
				namespaceManager.AddNamespace(@"dc", @"http://purl.org/dc/elements/1.1/");
				namespaceManager.AddNamespace(@"sy", @"http://purl.org/rss/1.0/modules/syndication/");

				string strFeedAutoConfigFormat = null;
				string strTitle = null;
				// Stays -1 when the feed gives no interval, as for both Atom formats or a feed
				// without ttl or sy:updatePeriod.
				int intInterval = -1;

				// Formats are tried in this order: RSS 2.0 root, RDF root, Atom 0.3 namespace,
				// then Atom 1.0 namespace.
				if (document.SelectSingleNode(@"/rss") != null)
				{
					// RSS
					strFeedAutoConfigFormat = LANNEVEL.BrariZo.Blogging.BlogFeedFormat.RSS.ToString();
					strTitle = document.SelectSingleNode(@"/rss/channel/title").InnerText;

					if (document.SelectSingleNode(@"/rss/channel/ttl") != null)
					{
						intInterval = int.Parse(document.SelectSingleNode(@"/rss/channel/ttl").InnerText);
					}
				}
				else if (document.SelectSingleNode(@"/rdf:RDF", namespaceManager) != null)
				{
					// RSS 1.0 / RDF
					namespaceManager.AddNamespace(@"", @"http://purl.org/rss/1.0/");

					strFeedAutoConfigFormat = LANNEVEL.BrariZo.Blogging.BlogFeedFormat.RDF.ToString();
					strTitle = document.SelectSingleNode(@"/rdf:RDF/rss:channel/rss:title", namespaceManager).InnerText;
					if (document.SelectSingleNode(@"/rdf:RDF/rss:channel/sy:updatePeriod", namespaceManager) != null)
					{
						// The frequency is scaled to minutes by the period; for example,
						// updateFrequency 2 with "hourly" gives 2 * 60 = 120, and 1 with "daily"
						// gives 1440. An unrecognised period leaves the frequency unscaled.
						intInterval = int.Parse(document.SelectSingleNode(@"/rdf:RDF/rss:channel/sy:updateFrequency", namespaceManager).InnerText);

						string strUpdatePeriod = document.SelectSingleNode(@"/rdf:RDF/rss:channel/sy:updatePeriod", namespaceManager).InnerText;
						if (strUpdatePeriod == @"hourly")
						{
							intInterval *= 60;
						}
						else if (strUpdatePeriod == @"daily")
						{
							intInterval *= 60 * 24;
						}
						else if (strUpdatePeriod == @"weekly")
						{
							intInterval *= 60 * 24 * 7;
						}
						else if (strUpdatePeriod == @"monthly")
						{
							intInterval *= 60 * 24 * 30;
						}
						else if (strUpdatePeriod == @"yearly")
						{
							intInterval *= 60 * 24 * 365;
						}
					}
				}
				else if (document.SelectSingleNode(@"/atom:feed", namespaceManager) != null)
				{
					// Atom 0.3
					strFeedAutoConfigFormat = LANNEVEL.BrariZo.Blogging.BlogFeedFormat.Atom.ToString();
					strTitle = document.SelectSingleNode(@"/atom:feed/atom:title", namespaceManager).InnerText;
				}
				else if (document.SelectSingleNode(@"/atom1:feed", namespaceManager) != null)
				{
					// Atom 1.0
					strFeedAutoConfigFormat = LANNEVEL.BrariZo.Blogging.BlogFeedFormat.Atom1.ToString();
					strTitle = document.SelectSingleNode(@"/atom1:feed/atom1:title", namespaceManager).InnerText;
				}
				else
				{
					throw new Exception(@"Feed was not in a recognised format. Only RSS, RDF and Atom feeds are accepted.");
				}

				return strFeedAutoConfigFormat.Replace("\n", "") + "\n" + strTitle.Replace("\n", "") + "\n" + intInterval;
			}
		}
	}

	/// <summary>
	/// Runs before GetCallbackResult in the callback; the argument must hold at least three
	/// newline-separated parts: URL, username, password.
	/// </summary>
	void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
	{
		string[] astrArguments = eventArgument.Split('\n');

		_strAutoConfigureUrl = astrArguments[0];
		_strAutoConfigureUsername = astrArguments[1];
		_strAutoConfigurePassword = astrArguments[2];
	}

	#endregion

	#region Custom Event Handlers

	protected void saveButton_Click(object sender, EventArgs e)
	{
		// The same "id" rule as Page_Load decides between adding a new feed and updating an
		// existing one.
		string editFeedID = Request[@"id"];

		BloggingService bloggingService = new BloggingService();

		BlogFeed blogFeed;
		if (string.IsNullOrEmpty(editFeedID))
		{
			blogFeed = new BlogFeed();
			// New feeds start enabled; existing feeds keep their stored Enabled value.
			blogFeed.Enabled = true;
		}
		else
		{
			try
			{
				Guid feedGuid = new Guid(editFeedID);
				blogFeed = bloggingService.GetFeedDetails(feedGuid);
			}
			catch (FormatException)
			{
				Response.Redirect(ResolveClientUrl(@"~/Blogging/FeedList.aspx"), true);
				// Ends the method so that blogFeed is never used unassigned on this path.
				return;
			}
		}

		blogFeed.Name = NameTextBox.Text;
		blogFeed.Newsgroup = NewsgroupSelector.Wildmat;
		blogFeed.PullUrl = PullUrlTextBox.Text;
		blogFeed.PullUsername = PullUsernameTextBox.Text;
		// An empty username clears the password. A blank password box with a username keeps the
		// stored password, and a filled box replaces it.
		if (string.IsNullOrEmpty(blogFeed.PullUsername))
		{
			blogFeed.PullPassword = null;
		}
		else if (!string.IsNullOrEmpty(PullPasswordTextBox.Text))
		{
			blogFeed.PullPassword = PullPasswordTextBox.Text;
		}
		blogFeed.PullFormat = (BlogFeedFormat) Enum.Parse(typeof (BlogFeedFormat), PullFormatDropDownList.SelectedValue);
		// IntervalTextBox must hold an integer, or int.Parse throws.
		blogFeed.Interval = int.Parse(IntervalTextBox.Text);
		blogFeed.UseTTL = UseTTLCheckBox.Checked;
		blogFeed.PushUrl = PushUrlTextBox.Text;
		blogFeed.PushFormat = (BlogFeedAPI) Enum.Parse(typeof (BlogFeedAPI), PushFormatDropDownList.SelectedValue);
		blogFeed.BlogID = BlogIDTextBox.Text;
		blogFeed.PushUsername = PushUsernameTextBox.Text;
		if (string.IsNullOrEmpty(blogFeed.PushUsername))
		{
			blogFeed.PushPassword = null;
		}
		else if (!string.IsNullOrEmpty(PushPasswordTextBox.Text))
		{
			blogFeed.PushPassword = PushPasswordTextBox.Text;
		}

		// The same call saves both new and edited feeds.
		bloggingService.UpdateFeed(blogFeed);

        // Registers the feed's newsgroup pattern, named after the feed, as an active group in the
        // shared cache.
        CoreService.Current.NewsgroupCache.Add(NewsgroupSelector.Wildmat, NameTextBox.Text,
            GroupStatus.Active);

		Response.Redirect(ResolveClientUrl(@"~/Blogging/FeedList.aspx"), true);
	}

	#endregion
}
