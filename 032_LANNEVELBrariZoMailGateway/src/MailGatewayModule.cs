/*
 * Bridges newsgroup posts and mailing lists, and sends e-mail alerts about new posts. A
 * cached-item factory, registered in the constructor, records each newsgroup a saved article lands
 * in, keyed by message ID. After a post command, AfterExecuteCommand takes that list, hands the
 * post to the global and per-server mail feeds, and queues alert mails for matching notifications.
 * A post whose subject equals the server's notify subject also creates a notification in
 * BeforeExecuteCommand, marked by a private response code that AfterExecuteCommand turns into a
 * success reply. Server start and stop events start and stop the SMTP listeners and feeds.
 */
using System;
using System.Collections;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Text;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.AccessControl;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.SmtpServer;
using LANNEVEL.Common.TcpServer;
using System.Diagnostics;

namespace LANNEVEL.BrariZo.MailGateway
{
	[BrariZoModule("Mail gateway", "Provides a gateway between mailing lists and newsgroups", 5, 0, 1, 2)]
	public class MailGatewayModule : MarshalByRefObject, IModuleServer
	{
		#region Instance Variables
		/// <summary>
		/// Filled lazily by the Settings getter or replaced by its setter; either way its Module is
		/// pointed back at this instance.
		/// </summary>
		private MailGatewaySettings _oSettings;
		/// <summary>
		/// Running SMTP listeners keyed by virtual server ID, with 0 for the global listener;
		/// StartFeeds adds entries and StopFeeds removes them.
		/// </summary>
		private Hashtable _oServers;
		/// <summary>
		/// Maps a message ID to an ArrayList of the newsgroup names the article was saved to. The
		/// cache factory fills it, AfterExecuteCommand empties it per post, and both lock its
		/// SyncRoot.
		/// </summary>
		private Hashtable _oArticesToSend;
		/// <summary>
		/// Count of started virtual servers, shared by all instances and updated with Interlocked.
		/// Only the call that moves it from 0 to 1, or from 1 to 0, handles the global feeds.
		/// </summary>
		private static long _lRunningServers = 0;
		/// <summary>
		/// Set by each constructor call, so Current returns the most recently built module.
		/// </summary>
		private static MailGatewayModule _oCurrent;
		#endregion

		#region Constructors
		public MailGatewayModule()
		{
			_oServers = new Hashtable();
			_oArticesToSend = new Hashtable();

			// The factory shares _oArticesToSend, so saves reported by the newsgroup cache feed
			// the lookup that runs after each post.
			NewsgroupCache.RegisterCachedItemFactory(new MailGatewayMessageNotifications(_oArticesToSend));
			_oCurrent = this;
		}
		#endregion

		#region Public Properties
		public static MailGatewayModule Current
		{
			get
			{
				return _oCurrent;
			}
		}

		/// <summary>
		/// Typed view of Settings; going through the property creates the settings on first use.
		/// </summary>
		private MailGatewaySettings MailGatewaySettings
		{
			get
			{
				return (MailGatewaySettings)Settings;
			}
		}

		/// <summary>
		/// Gets the global settings for this module
		/// </summary>
		public LANNEVEL.BrariZo.Common.ModuleSettings Settings
		{
			get
			{
				if (_oSettings == null)
				{
					_oSettings = new MailGatewaySettings();
					_oSettings.Module = this;
				}

				return _oSettings;
			}
			set
			{
				_oSettings = (MailGatewaySettings)value;
				_oSettings.Module = this;
			}
		}
		#endregion

		#region Public Methods
		public void ServerStarted(VirtualServer server)
		{
			// The first server to start also starts the global listener and feeds (null server)
			// before its own. With no servers running, the count goes from 0 to 1 and
			// StartFeeds(null) runs once.
			if (Interlocked.Increment(ref _lRunningServers) == 1)
			{
				StartFeeds(null);
			}

			StartFeeds(server);
		}

		public void ServerStopped(VirtualServer server)
		{
			// Only the stop that brings the count back to 0 shuts the global listener and feeds;
			// the server's own are stopped after that.
			if (Interlocked.Decrement(ref _lRunningServers) == 0)
			{
				StopFeeds(null);
			}

			StopFeeds(server);
		}

		public void UserConnected(ConnectionData connection, ResponseData response)
		{
		}

		// Subscription notifications
		public void BeforeExecuteCommand(ConnectionData connection)
		{
			// Only posts made on a virtual server are checked for a notification request.
			if (connection.CurrentCommand.PostedArticle != null &&
				connection.VirtualServer != null)
			{
				MailGatewaySettings.ServerSetting oServerSettings = (MailGatewaySettings.ServerSetting)MailGatewaySettings[connection.VirtualServer];

				// The invariant-culture, case-insensitive compare means a subject that differs
				// from NotifySubject only in case still counts as a request.
				if (CaseInsensitiveComparer.DefaultInvariant.Compare(
					connection.CurrentCommand.PostedArticle.ClientArticle.Subject,
					oServerSettings.NotifySubject) == 0)
				{
					try
					{
						CreateNotification(
							connection,
							connection.CurrentCommand.PostedArticle.ClientArticle.FromEMail,
							connection.CurrentCommand.PostedArticle.Newsgroups,
							connection.CurrentCommand.PostedArticle.GetSingleHeaderString(Headers.References));

						// This private code marks the response so that AfterExecuteCommand can
						// replace it with a success reply asking the user to confirm by e-mail.
						connection.CurrentResponse.ResponseCode = (ResponseCode)NOTIFICATION_TEMP_RESULT;
					}
					catch (Exception e)
					{
						// A failed request, such as one with no e-mail address or an unknown
						// referenced article, is reported as a failed post carrying the exception
						// text.
						connection.CurrentResponse.ResponseCode = ResponseCode.PostingFailed;
						connection.CurrentResponse.ResponseLine = "Error creating notifications - " + e.Message;
					}
				}
			}
		}

		/// <summary>
		/// Private marker cast to ResponseCode. It is set in BeforeExecuteCommand and replaced in
		/// AfterExecuteCommand.
		/// </summary>
		private const int NOTIFICATION_TEMP_RESULT = 641;


		public void AfterExecuteCommand(ConnectionData connection)
		{
			if (connection.CurrentCommand.PostedArticle != null)
			{
				string strMessageID = connection.CurrentCommand.PostedArticle.MessageID;
				string strNewsgroups = null;
				ArrayList oNewsgroups;

                // Locking on the OBJECTS collection, so that data don't get removed while
                // this is trying to read it
                lock (_oArticesToSend.SyncRoot)
                {
                    // Reading and removing happen under one lock, so a concurrent save cannot add
                    // to a list that has already been taken.
                    oNewsgroups = (ArrayList)_oArticesToSend[strMessageID];

                    if (oNewsgroups != null)
                    {
                        // The entry is removed as it is read, so each saved article is forwarded
                        // at most once. Saves into a.b and then c.d give the list "a.b,c.d".
                        _oArticesToSend.Remove(strMessageID);

                        foreach (string name in oNewsgroups)
                        {
                            // Comma-delimited list
                            if (strNewsgroups == null)
                            {
                                strNewsgroups = name;
                            }
                            else
                            {
                                strNewsgroups = strNewsgroups + "," + name;
                            }
                        }
                    }
                }

				// A body that begins with "\x01" followed by CRLF clears the list, so that article
				// is neither forwarded to feeds nor matched against notifications.
				if (connection.CurrentCommand.PostedArticle.Body.StartsWith("\x01\r\n"))
				{
					strNewsgroups = null;
				}

				if (strNewsgroups != null)
				{
					// Convert the message and forward to remote
					if (connection.VirtualServer != null)
					{
						// With a virtual server, the global feeds also get the post. With none,
						// the lookup below already returns the global setting, so the global feeds
						// get it once.
						MailGatewaySettings.GlobalSetting oGlobalSettings = (MailGatewaySettings.GlobalSetting)MailGatewaySettings[(VirtualServer)null];

						foreach (MailFeed feed in oGlobalSettings.Feeds)
						{
							feed.SendArticle(connection, strNewsgroups);
						}
					}

					MailGatewaySettings.GlobalSetting oSettings = (MailGatewaySettings.GlobalSetting)MailGatewaySettings[connection.VirtualServer];

					foreach (MailFeed feed in oSettings.Feeds)
					{
						feed.SendArticle(connection, strNewsgroups);
					}

					// Notifications are checked on every cached virtual server, not only the one
					// posted to, and each uses its own sender and confirm-host settings.
					foreach (VirtualServer server in CoreService.Current.VirtualServerCache)
					{
						MailGatewaySettings.ServerSetting oServerSettings = (MailGatewaySettings.ServerSetting)MailGatewaySettings[server];
						string strFromAddress = oServerSettings.NotifyFromAddress;

						// An empty per-server sender falls back to the common SMTP From address.
						if (strFromAddress == null || strFromAddress == string.Empty)
						{
							strFromAddress = CommonSettings.Current.SMTPFromAddress;
						}

						foreach (Notification notification in oServerSettings.Notifications)
						{
							if (notification.Matches(connection.CurrentCommand.PostedArticle, strNewsgroups))
							{
								SendNotification oOperation = new SendNotification(
									notification,
									oServerSettings.SecureNotifyConfirmations ? "https" : "http",
									oServerSettings.NotifyConfirmHost,
									oServerSettings.NotifyFromName,
									strFromAddress,
									connection.CurrentCommand.PostedArticle);

								// Send only queues the mail on the thread pool, so the post
								// command does not wait for SMTP.
								oOperation.Send();
							}
						}
					}
				}
			}

			// Runs for every command, so the marker set in BeforeExecuteCommand always ends as
			// ArticlePosted with the confirmation text.
			if ((int)connection.CurrentResponse.ResponseCode == NOTIFICATION_TEMP_RESULT)
			{
				connection.CurrentResponse.ResponseCode = ResponseCode.ArticlePosted;
				connection.CurrentResponse.ResponseLine = "Please check your e-mail to confirm your notification request.";
			}
		}


		public void UserDisconnected(ConnectionData connection)
		{
		}

		/// <summary>
		/// Builds a notification for either one thread (when a message ID is given) or the caller's
		/// readable newsgroups. It mails a confirmation unless the address is the user's known one,
		/// then saves the notification. Any error throws ApplicationException, and nothing is added
		/// or saved.
		/// </summary>
		public void CreateNotification(ConnectionData connection, string email, string newsgroups, string messageid)
		{
			string strError = null;
			MailGatewaySettings.ServerSetting oSettings = (MailGatewaySettings.ServerSetting)_oSettings[connection.VirtualServer];
			AccessControlModule oAccessControl = (AccessControlModule)CoreService.Current.GetModule(typeof(AccessControlModule));
			Notification oNotification = oSettings.Notifications.CreateNew();
			IPrincipalMetaData oMetaData = oAccessControl.GetUserMetaData(connection);
			bool bVerify = true;

			oNotification.Email = email;

			// A missing address, or a bare "@", falls back to the user's metadata address when
			// metadata is enabled; otherwise the request fails.
			if (string.IsNullOrEmpty(oNotification.Email) || oNotification.Email == "@")
			{
				if (oMetaData != null &&
					oMetaData.EnableMetaData == true &&
					!string.IsNullOrEmpty(oMetaData.EMailAddress))
				{
					oNotification.Email = oMetaData.EMailAddress;
				}
				else
				{
					strError = "You must include your e-mail address when requesting notifications";
				}
			}

			// When the address equals the user's own metadata address, no confirmation mail is
			// sent and the notification starts enabled. Any other address starts disabled.
			if (oMetaData != null &&
				oMetaData.EnableMetaData &&
				oMetaData.EMailAddress == oNotification.Email)
			{
				bVerify = false;
			}

			oNotification.Enabled = !bVerify;

			if (strError == null)
			{
				if (!string.IsNullOrEmpty(messageid))
				{
					// Strip off everything after a space - there may be extra comments on here in some cases
					int iSpace = messageid.IndexOf(" ");

					// Only the first token is kept. For example, "<a@b> <c@d>" becomes "<a@b>".
					if (iSpace > -1)
					{
						messageid = messageid.Substring(0, iSpace);
					}

					// The referenced article must exist on this virtual server. Its subject names
					// the thread in later mails, and Newsgroup stays null on this path.
					NewsArticle oArticle = connection.VirtualServer.Articles[messageid];

					if (oArticle == null)
					{
						strError = string.Format("Cannot find article {0} to add notification for", messageid);
					}
					else
					{
						oNotification.MessageID = messageid;
						oNotification.Subject = oArticle.ClientArticle.Subject;
					}
				}
				else
				{
					StringBuilder oNewsgroups = new StringBuilder();
					// Despite its name, this flag turns true after the first name is added and
					// then puts a comma before each later name.
					bool bFirstNewsgroup = false;

					// Only groups the caller may select are kept from the requested list, so a
					// requested group they cannot read is left out of the notification.
					foreach (Newsgroup oNewsgroup in oAccessControl.GetAllowedNewsgroups(
						connection,
						NewsgroupPermission.Select,
						newsgroups))
					{
						if (bFirstNewsgroup)
						{
							oNewsgroups.Append(",");
						}
						else
						{
							bFirstNewsgroup = true;
						}

						oNewsgroups.Append(oNewsgroup.Name);
					}

					oNotification.Newsgroup = oNewsgroups.ToString();
				}
			}

			if (strError == null)
			{
				if (bVerify)
				{
					string strMessageBody = "You, or someone using your e-mail address, requested automatic e-mail notifications when a new message is posted to the ";

					// Newsgroup is set only on the newsgroup path, so a null value means a thread
					// notification, described by its subject.
					if (oNotification.Newsgroup != null)
					{
						strMessageBody += oNotification.Newsgroup + " newsgroup";
						Newsgroup oNewsgroup = CoreService.Current.NewsgroupCache[oNotification.Newsgroup];

						if (oNewsgroup != null && oNewsgroup.Name != oNewsgroup.FriendlyName)
						{
							strMessageBody += " (" + oNewsgroup.FriendlyName + " forum)";
						}

						strMessageBody += ".";
					}
					else
					{
						strMessageBody += oNotification.Subject + " thread.";
					}

					strMessageBody += "\r\n\r\nTo confirm that you do wish to receive these notifications, please click on the link below.\r\n\r\nIf you do not want to receive these notifications, you do not need to take any further action.";
					// The link carries the notification's GUID, query-encoded, to
					// Alerts/Confirm.aspx on the configured host, using https when secure
					// confirmations are set.
					strMessageBody += string.Format(
						"\r\n\r\n{2}://{0}/Alerts/Confirm.aspx?id={1}",
						oSettings.NotifyConfirmHost,
						UrlEncoder.EncodeQueryString(oNotification.ID.ToString()),
						oSettings.SecureNotifyConfirmations ? "https" : "http");

					string strFromAddress = oSettings.NotifyFromAddress;
					string strFrom;

					if (strFromAddress == null || strFromAddress == string.Empty)
					{
						strFromAddress = CommonSettings.Current.SMTPFromAddress;
					}

					// The sender becomes "Name" <address> when a display name is set, and the bare
					// address otherwise.
					if (oSettings.NotifyFromName == null || oSettings.NotifyFromName == string.Empty)
					{
						strFrom = strFromAddress;
					}
					else
					{
						strFrom = string.Format(
							"\"{0}\" <{1}>",
							oSettings.NotifyFromName,
							strFromAddress);
					}

					try
					{
						CoreService.Current.SendMail(
							strFrom,
							oNotification.Email,
							"Confirm e-mail notifications",
							strMessageBody);
					}
					catch (Exception e)
					{
						// A mail failure is logged and becomes the request's error, so a
						// notification whose confirmation could not be sent is not saved.
						strError = e.Message;
						CoreService.Current.LogUnexpectedError(e);
					}
				}
			}

			if (strError == null)
			{
				oSettings.Notifications.Add(oNotification);
				// Settings are saved for this module's type right after the add.
				CoreService.Current.SaveSettings(this.GetType());
			}
			else
			{
				throw new ApplicationException(strError);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Stops first, so calling it twice for a server leaves a single listener. A null server
		/// works on the global settings and listener slot 0.
		/// </summary>
		private void StartFeeds(VirtualServer server)
		{
			StopFeeds(server);
			MailGatewaySettings.GlobalSetting settings = (MailGatewaySettings.GlobalSetting)Settings[server];

			if (settings != null)
			{
				if (settings.EndPoints.Count > 0)
				{
					// One listener per settings entry binds all its endpoints. Sender checks,
					// recipient checks and incoming mail are handed to the feed collection.
					LANNEVEL.Common.SmtpServer.SmtpServer smtp = new LANNEVEL.Common.SmtpServer.SmtpServer();

					foreach (EndPoint endPoint in settings.EndPoints)
					{
						smtp.BindTo(endPoint);
					}

					smtp.CheckSender = new SmtpHandler(settings.Feeds.CheckSender);
					smtp.CheckRecipient = new SmtpHandler(settings.Feeds.CheckRecipient);
					smtp.SendMail = new SmtpDataHandler(settings.Feeds.ReceiveMail);

					try
					{
						smtp.Start();
					}
					catch (System.Net.Sockets.SocketException e)
					{
						// A bind failure is logged and not rethrown, so the feeds below still
						// start. The listener is still stored, so StopFeeds calls Stop on it.
						CoreService.Current.LogError(
							string.Format("Unable to listen for SMTP connections to {0} - {1}",
							server == null ? "global mailing lists" : "virtual server " + server.Name,
							e.Message),
							EventLogEntryType.Error,
							FailureTypes.UnexpectedError,
							FailureCategories.General);
					}

					int iID = server == null ? 0 : server.ID;
					_oServers[iID] = smtp;
				}

				foreach (MailFeed feed in settings.Feeds)
				{
					feed.Start();
				}
			}
		}

		private void StopFeeds(VirtualServer server)
		{
			int iID = server == null ? 0 : server.ID;
			// The null-server mapping to 0 mirrors StartFeeds, so the global listener is found
			// under the same key it was stored with.
			LANNEVEL.Common.SmtpServer.SmtpServer smtp = (LANNEVEL.Common.SmtpServer.SmtpServer)_oServers[iID];

			if (smtp != null)
			{
				smtp.Stop();
				_oServers.Remove(iID);
			}

			MailGatewaySettings.GlobalSetting settings = (MailGatewaySettings.GlobalSetting)Settings[server];

			if (settings != null)
			{
				foreach (MailFeed feed in settings.Feeds)
				{
					feed.Stop();
				}
			}
		}
		#endregion

		#region SendNotifications
		/// <summary>
		/// Captures what one alert mail needs so that it can be built and sent on a pool thread.
		/// </summary>
		private class SendNotification
		{
			private Notification _oNotification;
			/// <summary>
			/// This protocol and host are used for both the article link and the delete link.
			/// </summary>
			private string _strDeleteProcotol;
			private string _strDeleteHost;
			private string _strFromName;
			private string _strFromAddress;
			private NewsArticle _oArticle;

			public SendNotification(Notification notification, string protocol, string host, string fromName, string fromAddress, NewsArticle article)
			{
				_oNotification = notification;
				_strDeleteProcotol = protocol;
				_strDeleteHost = host;
				_strFromName = fromName;
				_strFromAddress = fromAddress;
				_oArticle = article;
			}

			#region Public PRoperties
			public Notification Notification
			{
				get
				{
					return _oNotification;
				}
			}

			public string DeleteProtocol
			{
				get
				{
					return _strDeleteProcotol;
				}
			}

			public string DeleteHost
			{
				get
				{
					return _strDeleteHost;
				}
			}

			public string FromName
			{
				get
				{
					return _strFromName;
				}
			}

			public string FromAddress
			{
				get
				{
					return _strFromAddress;
				}
			}

			public NewsArticle Article
			{
				get
				{
					return _oArticle;
				}
			}
			#endregion

			#region Public Methods
			public void Send()
			{
				// Queues the private overload. Errors in it are caught and logged there and are
				// never rethrown to the posting thread.
				ThreadPool.QueueUserWorkItem(Send);
			}
			#endregion

			#region Private Methods
			private void Send(object state)
			{
				try
				{
					// Even if the news article is cross-posted, he's only subscribed to 1, so send it
					// for the first one. The next news article he recieves will be for the newsgroups.
					string strName;
					string strDescription;
					Newsgroup oNewsgroup;

					if (Notification.Newsgroup != null)
					{
						// For a newsgroup notification, the mail names the first group in the
						// article's Newsgroups header, for example "a.b" for "a.b,c.d".
						string strNewsgroup = Article.Newsgroups.Split(',')[0];
						strDescription = string.Format("{0} newsgroup", strNewsgroup);
						oNewsgroup = CoreService.Current.NewsgroupCache[strNewsgroup];

						if (oNewsgroup != null && oNewsgroup.Name != oNewsgroup.FriendlyName)
						{
							strDescription += string.Format(" ({0} forum)", oNewsgroup.FriendlyName);
						}
					}
					else
					{
						strDescription = string.Format("{0} thread", Notification.Subject);
					}

					strName = "New article in " + strDescription;

					string strBody = "A new article has been posted to the " + strDescription + ". The details of the new article are shown below.";

					strBody += "\r\n\r\nSubject: " + Article.ClientArticle.Subject;
					strBody += "\r\nAuthor: " + Article.ClientArticle.FromName;
					strBody += "\r\n\r\nTo read the new article, click on the link below.";
					// The read link is built from the article's first linked newsgroup.
					strBody += "\r\n\r\n" + DeleteProtocol + "://" + DeleteHost + "/" +
						LANNEVEL.BrariZo.Web.UI.UrlHelper.GetArticleLink((Control)null, Article, Article.LinkedNewsgroups[0].Newsgroup);
					strBody += "\r\n\r\nIf you do not wish to continue receiving these notifications, please click on the link below.";
					strBody += "\r\n\r\n" + DeleteProtocol + "://" + DeleteHost + "/Alerts/Delete.aspx?id=" +
						UrlEncoder.EncodeQueryString(Notification.ID.ToString());

					string strFrom;

					if (String.IsNullOrEmpty(FromName))
					{
						strFrom = FromAddress;
					}
					else
					{
						strFrom = string.Format(
							"\"{0}\" <{1}>",
							FromName,
							FromAddress);
					}

					try
					{
						CoreService.Current.SendMail(
							strFrom,
							Notification.Email,
							strName,
							strBody);
					}
					catch (Exception e)
					{
						// Mail errors are logged as e-mail warnings. Any other failure while
						// building the mail reaches the outer handler and is logged as unexpected.
						CoreService.Current.LogError(string.Format(
							"Error sending e-mail notification to {0} - {1}",
							Notification.Email,
							e.Message), EventLogEntryType.Warning, FailureTypes.EMailError, FailureCategories.General);
					}
				}
				catch (Exception e)
				{
					CoreService.Current.LogUnexpectedError(e);
				}
			}
			#endregion
		}
		#endregion

		#region MailGatewayMessageNotifications
		/// <summary>
		/// Newsgroup cache hook whose only effect is in ArticleSaved. The other callbacks return
		/// this and keep nothing per newsgroup.
		/// </summary>
		private class MailGatewayMessageNotifications : INewsgroupCachedItemFactory
		{
			private Hashtable _oArticlesToSend;

			public MailGatewayMessageNotifications(Hashtable articlesToSend)
			{
				_oArticlesToSend = articlesToSend;
			}

			#region Public Methods
			public object ArticleUpdated(object value, Newsgroup newsgroup, NewsArticle article, int index)
			{
				return this;
			}

			public object ArticleDeleted(object value, Newsgroup newsgroup, NewsArticle article, int index)
			{
				return this;
			}

			public object GetValue(Newsgroup newsgroup)
			{
				return this;
			}

			public object ArticleSaved(object value, Newsgroup newsgroup, NewsArticle article, int index)
			{
				// A post cross-posted to n groups is saved n times, so its list gains one name per
				// save under the same message ID.
				if (article != null)
				{
                    ArrayList oNewsgroups;

                    // Lock on the OBJECTS collection, so it won't automatically remove the data while
                    // we are trying to save it
                    lock (_oArticlesToSend.SyncRoot)
                    {
                        oNewsgroups = (ArrayList)_oArticlesToSend[article.MessageID];

                        if (oNewsgroups == null)
                        {
                            oNewsgroups = new ArrayList();
                            _oArticlesToSend[article.MessageID] = oNewsgroups;
                        }

                        oNewsgroups.Add(newsgroup.Name);
                    }
				}

				return this;
			}

			public void Close(object value, Newsgroup newsgroup)
			{
			}

			public object Initialize(Newsgroup newsgroup)
			{
				return this;
			}

			public void Delete(object value, Newsgroup newsgroup)
			{
			}

			public object NewsgroupRenamed(object value, Newsgroup newsgroup, string from, string to)
			{
				return this;
			}
			#endregion
		}
		#endregion
	}
}
