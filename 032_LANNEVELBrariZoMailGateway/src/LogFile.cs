/*
 * Writes gateway log lines as tab-separated records of timestamp, severity, message and message
 * ID, and parses stored lines back through LogEntry.Parse.
 */
using System;
using LANNEVEL.BrariZo.Common;
using System.Diagnostics;
using System.Globalization;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class LogFile : RolloverLogFile
	{
		#region Constructors
		public LogFile(LogFiles logFiles, DateTime date)
			: base(logFiles, date)
		{
		}
		#endregion

		#region Internal Methods
		internal void WriteEntry(EventLogEntryType severity, string message)
		{
			WriteEntry(severity, message, (NewsArticle)null);
		}

		internal void WriteEntry(EventLogEntryType severity, string message, NewsArticle article)
		{
			string strMessageID = string.Empty;

			if (article != null)
			{
				strMessageID = article.MessageID;
			}

			WriteEntry(severity, message, strMessageID, article != null);
		}

		internal void WriteEntry(EventLogEntryType severity, string message, string messageID, bool useMessageID)
		{
			if (messageID == null)
			{
				messageID = string.Empty;
			}

			// Tabs and CRLF pairs become spaces so that each entry stays on one line with four
			// tab-separated fields.
			message = message.Replace('\t', ' ').Replace("\r\n", " ");

			// The "s" format with the invariant culture gives the sortable yyyy-MM-ddTHH:mm:ss
			// pattern in local time. A null message ID was already turned into an empty field.
			base.WriteEntry(string.Format("{0}\t{1}\t{2}\t{3}",
				DateTime.Now.ToString("s", CultureInfo.InvariantCulture), severity, message, messageID));
		}
		#endregion

		#region Protected Methods
		protected override object Parse(string contents)
		{
			return LogEntry.Parse(contents);
		}
		#endregion
	}
}
