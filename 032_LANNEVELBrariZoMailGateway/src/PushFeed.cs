using System;
using System.Diagnostics;
using System.Threading;

using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Net;
using LANNEVEL.Common.Threading;
using LANNEVEL.BrariZo.Common;


namespace LANNEVEL.BrariZo.MailGateway
{
	/// <summary>
	/// Mails articles to subscribers one by one and collects them into a daily digest for digest
	/// subscribers.
	/// </summary>
	public class PushFeed : Feed
	{
		// members
		private RecipientCollection				_oRecipients;
		private RecipientCollection				_oDigestRecipients;
		private RemoteStringCollection			_oBlockedRecipients;
		private string							_strDigest;
		private DateTime						_dtLastDigestSent;
		private int								_iDigestCount;
		private object							_oDigestThread;
        private object                          _oDigestLock;


		public PushFeed() : base()
		{
			_oBlockedRecipients = new RemoteStringCollection();
			// Both recipient lists share one blocked list, so blocking an address affects regular
			// and digest delivery alike.
			_oRecipients = new RecipientCollection(_oBlockedRecipients);
			_oDigestRecipients = new RecipientCollection(_oBlockedRecipients);

			_strDigest = string.Empty;
			// A new feed sends its first digest no earlier than a day after it is created, unless
			// LastDigestSent is set.
			_dtLastDigestSent = DateTime.Now;
            // Guards _strDigest, which is appended to by pool threads in Run and sent and reset by
            // RunDigest.
            _oDigestLock = new object();
		}


		/// <summary>
		/// A collection of recipients for the feed
		/// </summary>
		public RecipientCollection Recipients
		{
			get
			{
				return this._oRecipients;
			}
		}


		/// <summary>
		/// A collection of recipients for the feed
		/// </summary>
		public RecipientCollection DigestRecipients
		{
			get
			{
				return this._oDigestRecipients;
			}
		}

		
		/// <summary>
		/// A collection of addresses blocked from receiving any articles including unsubscribing
		/// </summary>
		public RemoteStringCollection BlockedRecipients
		{
			get
			{
				return this._oBlockedRecipients;
			}
		}


		/// <summary>
		/// Buffer that stores digest
		/// </summary>
		public string Digest
		{
			// Bare LF is converted to CRLF only when the text contains no CRLF at all, e.g. "a\nb"
			// becomes "a\r\nb". Mixed line endings are left as they are.
			set
			{
				// hack to work with linux/windows newlines properly
				if(value != null && value.IndexOf("\n") > -1 && value.IndexOf("\r\n") == -1)
					value = value.Replace("\n", "\r\n");

				this._strDigest = value;
			}
			get
			{
				return this._strDigest;
			}
		}


		/// <summary>
		/// The last digest date
		/// </summary>
		public DateTime LastDigestSent
		{
			set
			{
				this._dtLastDigestSent = value;
			}
			get
			{
				return this._dtLastDigestSent;
			}
		}


		/// <summary>
		/// The number of digests sent
		/// </summary>
		public int DigestCount
		{
			set
			{
				this._iDigestCount = value;
			}
			get
			{
				return this._iDigestCount;
			}
		}
		


		/// <summary>
		/// Process a subscription request
		/// </summary>
		/// <param name="subscribe">Whether to subscribe or unsubscribe</param>
		/// <param name="digest">Whether the user has requested digest mode</param>
		/// <param name="cancel">Whether the operation is being cancelled</param>
		/// <param name="address">The recipient of the message</param>
		/// <param name="token">The verification token</param>
		/// <param name="message">The e-mail message sent to the feed</param>
		public void ProcessSubscriptionRequest(bool subscribe, bool digest, bool cancel, string address, string token, MailMessage message)
		{
			SubscriptionAuthenticator.ProcessRequest(subscribe, digest, cancel, this.MailFeed, address, token, message);
		}


		/// <summary>
		/// The task runs daily, and RunDigest itself also requires more than a day since the last
		/// digest.
		/// </summary>
		internal override void Start()
		{
			// call base first
			base.Start();

			// initialize the digest thread
			this._oDigestThread = Scheduler.RegisterTask(new WaitCallback(this.RunDigest), null, new ConstantPeriodSchedule(TimeSpan.FromDays(1), true));
		}


		internal override void Stop()
		{
			// call base first
			base.Stop();

			// kill the digest thread - there should be no digests in the buffer here as the feed termination event was flagged
			// we check just in case
			if(this._oDigestThread != null)
			{
				Scheduler.UnregisterTask(this._oDigestThread);
				this._oDigestThread = null;
			}
		}


		/// <summary>
		/// Runs on a pool thread once per article. It adds the article to the digest buffer, then
		/// mails it to each regular subscriber.
		/// </summary>
		private void Run(object state)
		{
			try
			{
				NewsArticle article = (NewsArticle)state;
				
				// strip Content-Type
				byte[] type;
				// Content-Type is left out of the digest copy and restored before the article is
				// mailed on its own.
				lock(this._oDigestLock)
				{
					type = article.GetSingleHeader("Content-Type");
					if(type != null)
						article.DeleteHeaderValue("Content-Type");
					
					// append to digest
					this._strDigest += "\r\n\r\n--boundary\r\n\r\n";
					this._strDigest += article.ToString();
					
					// restore Content-Type
					if(type != null)
						article.SetHeaderValue("Content-Type", type);
				}

				// prepare smtp
				Smtp smtp = new Smtp(CommonSettings.Current.SMTPServer, CommonSettings.Current.SMTPPort, CommonSettings.Current.SMTPUsername, CommonSettings.Current.SMTPPassword);
				smtp.EscapeData = false;

				// retrieve initial raw data - for mail list
				byte[] data = null;
				// For mailing lists the rendered bytes are identical for every subscriber, so they
				// are built once. Otherwise the To header changes per recipient and the article is
				// rendered again each time.
				if(this.MailFeed.IsMailingList)
					data = article.ToString(true, true);
				
				// send article to every recipient
				foreach(Recipient recipient in this.Recipients)
				{
					try
					{
						// determine from address
						string from;
						if(this.MailFeed.IsMailingList)
						{
							// The envelope sender carries the recipient as a bounce parameter, so
							// a bounce returns to the list address and ReceiveMail unsubscribes
							// that recipient.
							VERPAddress verp = new VERPAddress(this.MailFeed.SmtpReceiveAddress);
							verp.AddParameter("bounce", recipient.Address);
							from = verp.ToString();
						}
						else
						{
							from = article.ClientArticle.FromEMail;
							article.SetHeaderValue("To", recipient.Address);
							data = article.ToString(true, true);
						}

						// send article
						smtp.SendRaw(from, recipient.Address, null, data);
						((LogFile)this.MailFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Sent article to {0}", recipient.Address), article);
					}
					catch(Exception ex)
					{
						((LogFile)this.MailFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Error sending article to {0} - {1}", recipient.Address, ex.Message), article);
					}
				}
			}
			catch(Exception ex)
			{
				// log error
				CoreService.Current.LogUnexpectedError(ex);
			}
		}


		private void RunDigest(object state)
		{
			try
			{
				// Captured once so the comparison and the stored LastDigestSent use the same time.
				DateTime runTime = DateTime.Now;
				lock(this._oDigestLock)
				{
					// Sends only when strictly more than a day has passed and the buffer is not
					// empty. The buffer is cleared after sending even if no digest subscribers
					// exist.
					if(this._dtLastDigestSent < runTime - TimeSpan.FromDays(1) && _strDigest != string.Empty)
					{
						// build header
						string header = string.Format("Subject: {0} Digest vol {1}", this.MailFeed.Name, ++this.DigestCount);
						header += string.Format("\r\nFrom: \"{0}\" <{1}>", this.MailFeed.Name, this.MailFeed.SmtpReceiveAddress);
						header += "\r\nPrecedence: list";
						header += "\r\nMIME-Version: 1.0";
						header += "\r\nContent-Type: multipart/digest; boundary=\"boundary\"";
						header += string.Format("\r\nDate: {0}", DateTimeTZ.Now);
						if(this.MailFeed.UnsubscribeAddress != null && this.MailFeed.UnsubscribeAddress != string.Empty)
							header += string.Format("\r\nList-Unsubscribe: <mailto:{0}>", this.MailFeed.UnsubscribeAddress);
						if(this.MailFeed.SubscribeAddress != null && this.MailFeed.SubscribeAddress != string.Empty)
							header += string.Format("\r\nList-Subscribe: <mailto:{0}>", this.MailFeed.SubscribeAddress);
						if(this.MailFeed.SmtpReceiveAddress != null && this.MailFeed.SmtpReceiveAddress != string.Empty)
							header += string.Format("\r\nList-Post: <mailto:{0}>", this.MailFeed.SmtpReceiveAddress);
						if(this.MailFeed.WebInfo != null && this.MailFeed.WebInfo != string.Empty)
							header += string.Format("\r\nList-Help: <{0}>", this.MailFeed.WebInfo);
						
						// build and reset digest
						this._strDigest = header + "\r\n\r\n" + this._strDigest + "\r\n\r\n--boundary--";

						// prepare smtp object
                        Smtp smtp = new Smtp(CommonSettings.Current.SMTPServer, CommonSettings.Current.SMTPPort, CommonSettings.Current.SMTPUsername, CommonSettings.Current.SMTPPassword);
						smtp.EscapeData = false;

						// send article to every recipient
						foreach(Recipient recipient in this.DigestRecipients)
						{
							try
							{
								VERPAddress verp = new VERPAddress(this.MailFeed.SmtpReceiveAddress);
								verp.AddParameter("bounce", recipient.Address);
								string newsender = verp.ToString();
								// A To header is prepended per recipient. Mailing lists show the
								// list name and address, while other feeds show the recipient.
								smtp.SendRaw(newsender, recipient.Address, null, "To: " + (this.MailFeed.IsMailingList ? string.Format("\"{0}\" <{1}>", this.MailFeed.Name, this.MailFeed.SmtpReceiveAddress) : recipient.Address) + "\r\n" + this._strDigest);
								((LogFile)this.MailFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Sent digest to {0}", recipient.Address), null);
							}
							catch(Exception ex)
							{
								((LogFile)this.MailFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Error sending article to {0} - {1}", recipient.Address, ex.Message), null);
							}
						}

						// update last digest sent
						this._dtLastDigestSent = runTime;

						// reset digest
						this._strDigest = string.Empty;
					}
				}
			}
			catch(Exception ex)
			{
				// log error
				CoreService.Current.LogUnexpectedError(ex);
			}
		}


		/// <summary>
		/// Works on a copy so header changes never reach the stored article. Delivery happens later
		/// on a pool thread, so this returns before any mail is sent.
		/// </summary>
		internal void SendArticle(NewsArticle article)
		{
			// create duplicate article to be used with smtp
			NewsArticle send = new NewsArticle(article);

			// replace from with that of feed
			if(this.MailFeed.IsMailingList)
			{
				// set list precedence and drop approval header
				send.SetHeaderValue("Precedence", "list");
				send.DeleteHeaderValue(Headers.Approved);

				// replace from
				if(article.ClientArticle.FromEMail == null || article.ClientArticle.FromEMail == string.Empty)
					send.From = string.Format("\"{0}\" <{1}>", article.ClientArticle.FromName, this.MailFeed.SmtpReceiveAddress);

				// set headers if mailing list
				if(this.MailFeed.IsMailingList)
				{
					send.SetHeaderValue("To", string.Format("\"{0}\" <{1}>", this.MailFeed.Name, this.MailFeed.SmtpReceiveAddress));
				}

				// add list information headers
				if(this.MailFeed.UnsubscribeAddress != null && this.MailFeed.UnsubscribeAddress != string.Empty)
					send.SetHeaderValue("List-Unsubscribe", string.Format("<mailto:{0}>", this.MailFeed.UnsubscribeAddress));
				else
					send.DeleteHeaderValue("List-Unsubscribe");
				// List headers are deleted when unset, rather than left alone, so values carried
				// in from the original article are not sent on.
				if(this.MailFeed.SubscribeAddress != null && this.MailFeed.SubscribeAddress != string.Empty)
					send.SetHeaderValue("List-Subscribe", string.Format("<mailto:{0}>", this.MailFeed.SubscribeAddress));
				else
					send.DeleteHeaderValue("List-Subscribe");
				if(this.MailFeed.SmtpReceiveAddress != null && this.MailFeed.SmtpReceiveAddress != string.Empty)
					send.SetHeaderValue("List-Post", string.Format("<mailto:{0}>", this.MailFeed.SmtpReceiveAddress));
				else
					send.DeleteHeaderValue("List-Post");
				if(this.MailFeed.WebInfo != null && this.MailFeed.WebInfo != string.Empty)
					send.SetHeaderValue("List-Help", string.Format("<{0}>", this.MailFeed.WebInfo));
				else
					send.DeleteHeaderValue("List-Help");
			}

			// add send to pool to process
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.Run), send);
		}
	}
}
