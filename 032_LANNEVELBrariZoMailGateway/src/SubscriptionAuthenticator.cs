/*
 * Runs the double opt-in for mailing-list subscriptions. A first request without a token stores a
 * pending Request under a random token and mails a confirmation whose subject carries that token.
 * A later request with the token applies the change to the feed's push lists, saves settings and
 * may send a welcome or goodbye message. Pending requests live in one static Hashtable shared by
 * all feeds and guarded by its SyncRoot, and cancel removes them without applying anything.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

using LANNEVEL.Common.Net;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class SubscriptionAuthenticator
	{
		private static System.Collections.Hashtable _oRequests;
		private static RandomNumberGenerator        _oRandom;

		static SubscriptionAuthenticator()
		{
			_oRequests = new System.Collections.Hashtable();
			_oRandom   = RandomNumberGenerator.Create();
		}

		/// <summary>
		/// With cancel set, a null token drops the first pending request that matches address,
		/// digest and subscribe, and a given token drops that one entry. Nothing is mailed in
		/// either case.
		/// </summary>
		public static void ProcessRequest(bool subscribe, bool digest, bool cancel, MailFeed feed, string address, string token, MailMessage message)
		{
			if (! cancel)
			{
				if (token == null)
				{
					token = SubscriptionAuthenticator.CreateToken(address);

					Request r;
					r.Subscribe = subscribe;
					r.Digest    = digest;
					r.Feed      = feed;
					r.Address   = address;
					r.Token     = token;
					r.Created   = DateTime.Now;

					lock (_oRequests.SyncRoot)
					{
						_oRequests[token] = r;
					}

					SendConfirmation(r);
				}
				else
				{
					// Surrounding whitespace is removed before the exact, case-sensitive Hashtable
					// lookup.
					token = token.Trim();

					Request r;

					lock (_oRequests.SyncRoot)
					{
						if (_oRequests.ContainsKey(token))
						{
							r = (Request) _oRequests[token];
						}
						else
						{
							((LogFile) feed.LogFiles.Current).WriteEntry(EventLogEntryType.Warning, string.Format("Received {0}subscription confirmation from {1} with invalid token '{2}'", subscribe ? "" : "un", address, token));
							// An unknown or already used token is logged and then thrown, and the
							// lists stay unchanged.
							throw new ApplicationException("The subscription request '" + token + "' is unknown");
						}
					}

					ProcessRequest(r, message);

					// send goodbye/welcome message if configured
					string body;
					// The caller's subscribe flag picks the welcome or goodbye text; a null or
					// empty text sends nothing.
					if (subscribe)
						body = feed.WelcomeMessage;
					else
						body = feed.GoodbyeMessage;

					if ((body != null) && (body != string.Empty))
					{
						string msg = "";
						msg += string.Format("From: {0}\r\n", subscribe ? feed.SubscribeAddress : feed.UnsubscribeAddress);
						msg += string.Format("To: {0}\r\n", address);
						msg += string.Format("Subject: {0} {1}\r\n", subscribe ? "Welcome to" : "Goodbye from", feed.Name);
						msg += string.Format("Date: {0}\r\n", DateTimeTZ.Now);
						msg += "\r\n";
						msg += body;

						Smtp smtp = new Smtp(CommonSettings.Current.SMTPServer, CommonSettings.Current.SMTPPort, CommonSettings.Current.SMTPUsername, CommonSettings.Current.SMTPPassword);

						// The return path carries the recipient as a bounce parameter, so a
						// bounced mail can be traced to the subscriber.
						VERPAddress returnPath = new VERPAddress(subscribe ? feed.SubscribeAddress : feed.UnsubscribeAddress);
						returnPath.AddParameter("bounce", address);

						smtp.SendRaw(returnPath.ToString(), address, null, msg);
					}
				}
			}
			else
			{
				if (token == null)
				{
					lock (_oRequests.SyncRoot)
					{
						foreach (Request r in _oRequests.Values)
						{
							if ((r.Address == address) && (r.Digest == digest) && (r.Subscribe == subscribe))
							{
								_oRequests.Remove(r.Token);
								break;
							}
						}
					}
				}
				else
				{
					lock (_oRequests.SyncRoot)
					{
						_oRequests.Remove(token);
					}
				}
			}
		}

		private static string CreateToken(string address)
		{
			byte[] bytes = new byte[4];
			_oRandom.GetBytes(bytes);
			// Masking the sign bit keeps the value in 0..2147483647, so the token is 1 to 6
			// base-36 characters.
			int i = BitConverter.ToInt32(bytes, 0) & 0x7fffffff;

			return ToBase36String(i);
		}

		private static string ToBase36String(int i)
		{
			// The recursion emits the most significant digit first: 1295 is 35*36+35, giving "ZZ",
			// and 0 gives "0".
			int remainder = i % 36;
			int div = i / 36;

			if (div > 0)
				return ToBase36String(div) + ToBase36Digit(remainder);
			else
				return new string(ToBase36Digit(remainder), 1);
		}

		private static char ToBase36Digit(int i)
		{
			// Digits 10..35 map to uppercase A..Z, so 10 is 'A' and 35 is 'Z'.
			if ((i >= 0) && (i <= 9))
				return (char) ('0' + i);
			else
				return (char) ('A' + i - 10);
		}

		/// <summary>
		/// Builds the raw message by hand with CRLF line ends and puts the token in brackets in the
		/// subject. It sends the message through the configured SMTP server and then logs it.
		/// </summary>
		private static void SendConfirmation(Request request)
		{
			string msg = "";
			msg += string.Format("From: {0}\r\n", request.Subscribe ? request.Feed.SubscribeAddress : request.Feed.UnsubscribeAddress);
			msg += string.Format("To: {0}\r\n", request.Address);
			msg += string.Format("Subject: Confirm {0} {1}subscription [{2}]\r\n", request.Feed.Name, request.Subscribe ? "" : "un", request.Token);
			msg += string.Format("Date: {0}\r\n", DateTimeTZ.Now);
			msg += "\r\n";
			
			if (request.Subscribe)
				msg += "You (or someone using your e-mail address) have requested a subscription to the " + request.Feed.Name + " mailing list.\r\n";
			else
				msg += "You (or someone using your e-mail address) have requested to unsubscribe from the " + request.Feed.Name + " mailing list.\r\n";

			msg += "\r\n";
			msg += string.Format("To confirm your {0}subscription request, reply to this e-mail.\r\n", request.Subscribe ? "" : "un");
			msg += "\r\n";
			msg += string.Format("If you do not want to {0}subscribe, simply ignore this message and no further messages will be sent to you.", request.Subscribe ? "" : "un");

			Smtp smtp = new Smtp(CommonSettings.Current.SMTPServer, CommonSettings.Current.SMTPPort, CommonSettings.Current.SMTPUsername, CommonSettings.Current.SMTPPassword);

			VERPAddress returnPath = new VERPAddress(request.Subscribe ? request.Feed.SubscribeAddress : request.Feed.UnsubscribeAddress);
			returnPath.AddParameter("bounce", request.Address);

			smtp.SendRaw(returnPath.ToString(), request.Address, null, msg);
			
			((LogFile) request.Feed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Sent {0}subscription confirmation to {1} with token {2}", request.Subscribe ? "" : "un", request.Address, request.Token));
		}

		/// <summary>
		/// Both lists are changed under the Recipients SyncRoot. Subscribing adds the address, with
		/// the confirming message's text, to the chosen list, and unsubscribing removes it from
		/// that list. The address is then removed from the other list, so it ends on at most one of
		/// them. If Add throws for a duplicate or blocked address, the pending request stays and
		/// nothing is saved.
		/// </summary>
		private static void ProcessRequest(Request request, MailMessage message)
		{
			RecipientCollection collection;
			lock (request.Feed.PushFeed.Recipients.SyncRoot)
			{
				collection = request.Digest ? request.Feed.PushFeed.DigestRecipients : request.Feed.PushFeed.Recipients;
				if (request.Subscribe)
					collection.Add(request.Address, message.ToString());
				else
					collection.Remove(request.Address);

				collection = request.Digest ? request.Feed.PushFeed.Recipients : request.Feed.PushFeed.DigestRecipients;
				collection.Remove(request.Address);
			}

			lock (_oRequests.SyncRoot)
			{
				_oRequests.Remove(request.Token);
			}

			if (request.Subscribe)
				((LogFile) request.Feed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Added subscriber {0}", request.Address));
			else
				((LogFile) request.Feed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Removed subscriber {0}", request.Address));

			// actually save the mailing lists
			CoreService.Current.QuickSaveSettings(typeof(MailGatewayModule), MailGatewayModule.Current.Settings);
		}

		/// <summary>
		/// Pending request data. As a struct it is copied into and out of the Hashtable, so
		/// changing a copy does not change the stored entry.
		/// </summary>
		private struct Request
		{
			public bool     Subscribe;
			public bool     Digest;
			public MailFeed Feed;
			public string   Address;
			public string   Token;
			public DateTime Created;
		}
	}
}
