using System;
using System.Diagnostics;
using System.Globalization;

using EventLogEntryType = System.Diagnostics.EventLogEntryType;

using LANNEVEL.Common;

namespace LANNEVEL.BrariZo.NewsFeeds
{
	/// <summary>
	/// A log entry for a feed.
	/// </summary>
	public class LogEntry : MarshalByRefObject
	{
		private DateTime _dtDate;
		private EventLogEntryType _eSeverity;
		private string _strMessage;
		private string _strMessageID;

		private LogEntry(DateTime date, EventLogEntryType severity, string message, string messageID)
		{
			_dtDate = date;
			_eSeverity = severity;
			_strMessage = message;
			_strMessageID = messageID;
		}

		/// <summary>
		/// The date and time the log entry was made.
		/// </summary>
		public DateTime Date
		{
			get {return _dtDate;}
		}

		/// <summary>
		/// The severity of the log entry.
		/// </summary>
		public EventLogEntryType Severity
		{
			get {return _eSeverity;}
		}

		/// <summary>
		/// The message of the log entry.
		/// </summary>
		public string Message
		{
			get {return _strMessage;}
		}

		/// <summary>
		/// The message ID of the log entry.
		/// </summary>
		public string MessageID
		{
			get {return _strMessageID;}
		}

		/// <summary>
		/// Converts a logging string to a log entry.
		/// </summary>
		/// <param name="log">The log string to parse.</param>
		/// <returns>The log entry contained within the log string.</returns>
		public static LogEntry Parse(string log)
		{
			// A line must have exactly four tab-separated fields: an ISO "s" timestamp, a severity
			// name, the message and the message ID. Any other field count, or a bad date or
			// severity, gives null.
			string[] bits = log.Split('\t');
			if(bits.Length != 4)
			{
				return null;
			}
			try
			{
				DateTime date = DateTime.ParseExact(bits[0], "s", CultureInfo.InvariantCulture);
				// Enum.Parse also accepts numeric strings and case-sensitive names. A name it does
				// not know throws ArgumentException, which is mapped to null below.
				EventLogEntryType severity = (EventLogEntryType)Enum.Parse(typeof(EventLogEntryType), bits[1]);
				string message = bits[2];
				string messageID = bits[3];
				return new LogEntry(date, severity, message, messageID);
			}
			catch(FormatException)
			{
				return null;
			}
			catch(ArgumentException)
			{
				return null;
			}
		}
	}
}
