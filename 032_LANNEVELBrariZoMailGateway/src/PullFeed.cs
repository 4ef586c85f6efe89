/*
 * Periodically fetches mail from a POP3 mailbox and injects each message into its mail feed. Start
 * registers Pull with the scheduler to run every Interval minutes, and Stop unregisters it before
 * stopping the base feed. The port defaults to 110 and the interval to 10.
 */
using System;
using System.Diagnostics;

using LANNEVEL.Common.Threading;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class PullFeed : Feed
	{
		private string _strServer;
		private int    _iPort;
		private string _strUsername;
		private string _strPassword;
		private int    _iInterval;
		private object _oThread;

		public PullFeed()
		{
			Port     = 110;
			Interval = 10;
		}

		public string Server
		{
			get {return _strServer;}
			set {_strServer = value;}
		}

		public int Port
		{
			get {return _iPort;}
			set {_iPort = value;}
		}

		public string Username
		{
			get {return _strUsername;}
			set {_strUsername = value;}
		}

		public string Password
		{
			get {return _strPassword;}
			set {_strPassword = value;}
		}

		public int Interval
		{
			get {return _iInterval;}
			set {_iInterval = value;}
		}

		internal override void Start()
		{
			base.Start();

			// The task is registered only once while _oThread is set. Interval is read here, so a
			// later change takes effect only after Stop and Start.
			if (_oThread == null)
				_oThread = Scheduler.RegisterTask(new System.Threading.WaitCallback(Pull), null, new ConstantPeriodSchedule(TimeSpan.FromMinutes(Interval), false));
		}

		internal override void Stop()
		{
			if (_oThread != null)
			{
				Scheduler.UnregisterTask(_oThread);
				_oThread = null;
			}

			base.Stop ();
		}

		/// <summary>
		/// Runs on the scheduler's thread. Any exception is written to the current log file as an
		/// error and is not rethrown.
		/// </summary>
		private void Pull(object state)
		{
			try
			{
				((LogFile) MailFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Starting downloading messages from POP3 server");

				using (Pop3Client pop = new Pop3Client(Server, Port, Username, Password))
				{
					foreach (Pop3Message message in pop.Messages)
					{
						((LogFile) MailFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, string.Format("Downloaded message {0}", message.Index));

						MailFeed.InjectArticle(message, true, null);

						// Delete runs only after InjectArticle returns. A message whose injection
						// throws is therefore not deleted, and the rest of that run is skipped.
						message.Delete();
					}
				}

				((LogFile) MailFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Information, "Finished downloading messages from POP3 server");
			}
			catch (Exception e)
			{
				((LogFile) MailFeed.LogFiles.Current).WriteEntry(EventLogEntryType.Error, string.Format("Error downloading mail messages to newsgroup - {0}", e.Message));
			}
		}
	}
}
