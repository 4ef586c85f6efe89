/*
 * Writes and reads the records in one rolling activity log. WriteEntry gathers the client address,
 * the optional host name, the command, the message ID and the response from a connection. It picks
 * a severity from the response code and passes one tab-joined line to the base class. Parse hands
 * a stored line to LogEntry.Parse, which expects this column order.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Logging
{
	public class LogFile : RolloverLogFile
	{
		private bool _bLogClientHost;
		private bool _bLogPasswords;

		/// <summary>
		/// The host and password flags come from the owning LogFiles when the file is created, so a
		/// later change to the settings does not affect an existing file.
		/// </summary>
		public LogFile(LogFiles logFiles, DateTime date, bool logClientHost, bool logPasswords)
			: base(logFiles, date)
		{
			_bLogClientHost = logClientHost;
			_bLogPasswords = logPasswords;
		}

		internal void WriteEntry(LogType type, ConnectionData connection)
		{
			string ip = connection.ClientAddress.ToString();
			string host = string.Empty;

			if (_bLogClientHost && connection.ClientHost != null)
			{
				// Tabs inside each field become spaces so that the line keeps exactly eight
				// columns.
				host = connection.ClientHost.HostName.Replace('\t', ' ');
			}

			string command = string.Empty;
			string messageID = string.Empty;
			string response = string.Empty;
			EventLogEntryType severity = EventLogEntryType.Information;

			// Connect and Disconnect entries leave command, message ID and response empty, and
			// their severity stays Information.
			if (type == LogType.Request)
			{
				StringBuilder commandBuilder = new StringBuilder();
				commandBuilder.Append(connection.CurrentCommand.Command);

				// When password logging is off, "AUTHINFO PASS secret" is written as "AUTHINFO
				// PASS *****". The check ignores case and applies only when there are exactly two
				// parameters.
				if (!_bLogPasswords && connection.CurrentCommand.Command.ToUpper() == "AUTHINFO" && connection.CurrentCommand.Parameters.Count == 2 && connection.CurrentCommand.Parameters[0].ToUpper() == "PASS")
				{
					commandBuilder.Append(" PASS *****");
				}
				else
				{
					foreach (string parameter in connection.CurrentCommand.Parameters)
					{
						commandBuilder.AppendFormat(" {0}", parameter);
					}
				}

				command = commandBuilder.ToString().Replace('\t', ' ');

				// The message ID of a posted article takes precedence over the ID of an article
				// that was retrieved.
				if (connection.CurrentCommand.PostedArticle != null && connection.CurrentCommand.PostedArticle.MessageID != null)
				{
					messageID = connection.CurrentCommand.PostedArticle.MessageID.Replace('\t', ' ');
				}
				else if (connection.CurrentResponse.RetrievedArticle != null)
				{
					messageID = connection.CurrentResponse.RetrievedArticle.MessageID.Replace('\t', ' ');
				}

				// For example, code 211 with the line "5 1 5 group" becomes "211 5 1 5 group".
				response = string.Format("{0} {1}", (int) connection.CurrentResponse.ResponseCode, connection.CurrentResponse.ResponseLine).Replace('\t', ' ');

				// A code from 400 to 499 is a Warning and 500 or above is an Error, so 481 gives a
				// Warning and 502 an Error.
				if ((int) connection.CurrentResponse.ResponseCode >= 400 && (int) connection.CurrentResponse.ResponseCode < 500)
				{
					severity = EventLogEntryType.Warning;
				}
				else if ((int) connection.CurrentResponse.ResponseCode >= 500)
				{
					severity = EventLogEntryType.Error;
				}
			}

			// The timestamp is the local time of writing, not the time the connection or command
			// started.
			base.WriteEntry(String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
				DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
				severity,
				type,
				ip,
				host,
				command,
				messageID,
				response));
		}

		protected override object Parse(string contents)
		{
			return LogEntry.Parse(contents);
		}
	}
}
