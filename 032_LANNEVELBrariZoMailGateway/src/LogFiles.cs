/*
 * Keeps a mail feed's rolling log files in the feed's directory and takes the retention count from
 * that feed.
 */
using System;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class LogFiles : RolloverLogFiles
	{
		private MailFeed _oFeed;
		private object _oSyncLock;

		public LogFiles(MailFeed feed) : base(feed.Path)
		{
			_oFeed = feed;
			_oSyncLock = new object();

			Initialize();
		}

		internal MailFeed Feed
		{
			get {return _oFeed;}
		}

		protected override int MaxLogs
		{
			get {return _oFeed.MaxLogs;}
		}

		protected override RolloverLogFile CreateLogFile(DateTime date)
		{
			// The lock makes concurrent callers for the same date share one LogFile instead of
			// adding two.
			lock (_oSyncLock)
			{
				foreach (RolloverLogFile lf in this)
					if (lf.Date == date)
						return lf;

				LogFile log = new LogFile(this, date);
				Add(log);

				return log;
			}
		}
	}
}
