using System;
using System.IO;
using System.Diagnostics;

using LANNEVEL.Common.Collections;
using LANNEVEL.Common.SmtpServer;
using LANNEVEL.Common.IO;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.AccessControl;


namespace LANNEVEL.BrariZo.MailGateway
{
	/// <summary>
	/// SMTP server callbacks shared by all mail feeds. Each recipient address is checked against
	/// every feed's list, subscribe and unsubscribe addresses.
	/// </summary>
	public class MailFeedCollection : RemoteCollection<MailFeed>
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public MailFeedCollection() : base()
		{
		}


        /// <summary>
        /// Provides type-safe indexing for a collection
        /// </summary>
        public new MailFeed this[int index]
        {
            get
            {
                return (MailFeed)base[index];
            }
            set
            {
                base[index] = value;
            }
        }


		/// <summary>
		/// Creates a new mail feed for the collection
		/// </summary>
		/// <returns>Newly created mail feed</returns>
		public MailFeed CreateNew()
		{
			return new MailFeed();
		}


		/// <summary>
		/// Determines whether user should be allowed to send mail through the Smtp server
		/// </summary>
		/// <param name="state">The session state</param>
		/// <param name="sender">The user who sent the mail</param>
		/// <returns>True if user should be allowed, otherwise false</returns>
		public bool CheckSender(SmtpState state, string sender)
		{
			// Senders are not filtered here. The subscriber check happens per recipient in
			// CheckRecipient.
			return true;
		}


		/// <summary>
		/// Determines whether the recipient exists
		/// </summary>
		/// <param name="state">The session state</param>
		/// <param name="recipient">The VERP decoded mail addresss to process</param>
		/// <returns>True is recipient exists, otherwise false</returns>
		public bool CheckRecipient(SmtpState state, string recipient)
		{
			// Set before the deliberate rejection so the catch block rethrows it without logging
			// it as an unexpected error.
			bool exists = false;
			try
			{
				// check for VERP
				VERPAddress verp = VERPAddress.Parse(recipient);
				// VERP parameters are dropped so an address like the list address with a bounce
				// parameter still matches the configured address.
				recipient = verp.BaseAddress;

				// scan through all feeds
				foreach(MailFeed feed in this)
				{
					// check subscribe/unsubscribe
					if(AddressMatch(feed.SubscribeAddress, recipient) || AddressMatch(feed.UnsubscribeAddress, recipient))
						return true;

					// check receive
					if(AddressMatch(feed.SmtpReceiveAddress, recipient))
					{
						// check if user should be a member
						if(feed.SubscriptionRequired)
						{
							// scan push feeds to check whether user is member
							bool allow = false;
							if(feed.PushFeed != null)
							{
								foreach(Recipient rec in feed.PushFeed.Recipients)
								{
									// Compares the envelope sender with each regular subscriber,
									// ignoring case. Digest-only subscribers are not checked here.
									if(AddressMatch(rec.Address, state.From))
									{
										allow = true;
										break;
									}
								}
							}
							
							// deny access if not a member
							if(!allow)
							{
								// flag that we have processed recipient address
								exists = true;

								throw new ApplicationException("Only subscribers can post messages to this list - send a message to " + feed.SubscribeAddress + " to subscribe");
							}
						}
						
						return true;
					}
				}
			}
			catch(Exception ex)
			{
				if(!exists)
					CoreService.Current.LogUnexpectedError(ex);
				// A bare throw keeps the stack trace, and the SMTP layer receives the exception as
				// the rejection.
				throw;
			}

			// the address did not exist
			return false;
		}
		private bool AddressMatch(string address1, VERPAddress address2)
		{
			return this.AddressMatch(address1, address2.BaseAddress);
		}
		/// <summary>
		/// Null on either side never matches, so unset feed addresses are ignored.
		/// </summary>
		private bool AddressMatch(string address1, string address2)
		{
			// validate addresses
			if(address1 != null && address2 != null && System.Collections.CaseInsensitiveComparer.DefaultInvariant.Compare(address1, address2) == 0)
				return true;
			return false;
		}


		/// <summary>
		/// Receives a mail message from a user
		/// </summary>
		/// <param name="state">The session state</param>
		/// <param name="message">The message data</param>
		/// <returns>True if the message was successfully received for all recipients, otherwise false</returns>
		public bool ReceiveMail(SmtpState state, byte[] message)
		{
			// Set before deliberate rejections so they are rethrown without being logged as
			// unexpected.
			bool processed = false;
			try
			{
				// parse e-mail message
				MailMessage mmsg;
				// The message is parsed once and reused for every feed and every recipient. Two
				// matching feeds both receive it.
				using(MemoryStream stream = new MemoryStream(message, false))
				using(BinaryLineReader reader = new BinaryLineReader(stream))
					mmsg = new MailMessage(reader);
				
				// find matching mail feeds
				string subject = mmsg.Article.ClientArticle.Subject.Trim();
				foreach(MailFeed feed in this)
				{
					// scan recipients
					foreach(string to in state.To)
					{
						// decode verp
						VERPAddress verp = VERPAddress.Parse(to);

						// determine feed type
						if(AddressMatch(feed.SmtpReceiveAddress, verp))
						{
							// check if this is a bounce
							string key = verp["bounce"];
							// PushFeed puts a bounce parameter in the envelope sender, so its
							// presence marks a failed delivery to that subscriber. Delay notices
							// and auto-replies are ignored here so they do not unsubscribe anyone.
							if(key != null)
							{
								// check for automated undelivered messages
								if(subject.ToUpper().IndexOf("DELAY") == -1 && subject.ToUpper().IndexOf("OUT OF OFFICE") == -1 && subject.ToUpper().IndexOf("OUT OF THE OFFICE") == -1 && subject.ToUpper().IndexOf("AUTOREPLY") == -1 && subject.ToUpper().IndexOf("AUTO REPLY") == -1 && subject.ToUpper().IndexOf("AUTO-REPLY") == -1)
								{
									// The subscriber is removed from both the regular and digest
									// lists.
									feed.PushFeed.Recipients.Remove(key);
									feed.PushFeed.DigestRecipients.Remove(key);
									((LogFile)feed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Unsubscribed {0} due to bounced message", to), null);
								}
							}
							else
							{
								// inject article into feed
								feed.InjectArticle(mmsg, false, state.From);
							}
						}
						else if(feed.PushFeed != null)
						{
							// determine if this is a ListServ style subscription request
							if(AddressMatch(feed.SubscribeAddress, verp) || AddressMatch(feed.UnsubscribeAddress, verp))
							{
								// check for undelivered message
								string bounce = verp["bounce"];
								// Normally the sender is acted on. For a real bounce, the address
								// carried in the bounce parameter is used instead.
								string address = state.From;
								if(bounce != null)
								{
									// check for automated undelivered messages
									if(subject.ToUpper().IndexOf("DELAY") > -1 || subject.ToUpper().IndexOf("OUT OF OFFICE") > -1 || subject.ToUpper().IndexOf("OUT OF THE OFFICE") > -1 || subject.ToUpper().IndexOf("AUTOREPLY") > -1 || subject.ToUpper().IndexOf("AUTO REPLY") > -1 || subject.ToUpper().IndexOf("AUTO-REPLY") > -1)
										bounce = null;
									else
										address = bounce;
								}

								// extract and authentication token
								string token = null;
								// The token is read from a trailing bracket, e.g. "Re: confirm
								// [abc123]" gives "abc123". Without "[", the whole subject minus
								// the final "]" is used.
								if(subject != null && subject.EndsWith("]"))
								{
									token = subject.Substring(subject.LastIndexOf("[") + 1);
									token = token.Substring(0, token.Length - 1);
								}

								// flag modification types whether this was a subscribe, the digest flag is set and if this was undelivered
								bool subscribe = AddressMatch(feed.SubscribeAddress, verp);
								// Digest mode is chosen by a method=digest VERP parameter on the
								// subscribe address.
								bool digest = verp["method"] == "digest";
								bool undelivered = bounce != null;

								// check for visibility
								if(subscribe && !undelivered && !feed.BypassAccessControl)
								{
									// check for visibility
									Newsgroup group = CoreService.Current.NewsgroupCache[feed.Newsgroup];
									// The visibility check is skipped when the group is not found
									// in the cache.
									if(group != null)
									{
										// retrieve user data
										ConnectionData information = new ConnectionData(null, feed.VirtualServer);
										information.EmailAddress = state.From;

										// connect to core
										ResponseData response = CoreService.Current.ConnectUser(information);
										try
										{
											// check response
											if(response.ResponseCode == ResponseCode.ServerNotReady)
											{
												// flag processed
												processed = true;

												throw new ApplicationException(response.ResponseLine);
											}

											// retrieve permission
											if(!AccessControlModule.Current.HasGenericNewsgroupPermission(information, NewsgroupPermission.Visible, group))
											{
												// flag processed
												processed = true;

												throw new ApplicationException("You do not have permission to access this newsgroup");
											}
										}
										finally
										{
											// disconnect user
											CoreService.Current.DisconnectUser(information);
										}
									}
								}

								// process subscription
								SubscriptionAuthenticator.ProcessRequest(subscribe, digest, undelivered, feed, address, token, mmsg);
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				if(!processed)
					CoreService.Current.LogUnexpectedError(ex);
				throw;
			}

			// Returns true whenever nothing threw, even if no feed matched any recipient.
			return true;
		}
	}
}
