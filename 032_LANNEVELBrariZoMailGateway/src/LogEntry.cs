/*
 * Holds one parsed gateway log line: its timestamp, event-log severity, message text and message
 * ID. Instances are built only through Parse, which splits a tab-separated line and returns null
 * instead of throwing when the line does not fit. The class derives from MarshalByRefObject, so
 * instances are passed by reference across remoting boundaries.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace LANNEVEL.BrariZo.MailGateway
{
	public class LogEntry : MarshalByRefObject
	{
		private DateTime              _dtDate;
		private EventLogEntryType     _eSeverity;
		private string                _strMessage;
		private string                _strMessageID;

		private LogEntry(DateTime date, EventLogEntryType severity, string message, string messageID)
		{
			_dtDate      = date;
			_eSeverity   = severity;
			_strMessage  = message;
			_strMessageID = messageID;
		}

		public DateTime Date
		{
			get {return _dtDate;}
		}

		public EventLogEntryType Severity
		{
			get {return _eSeverity;}
		}

		public string Message
		{
			get {return _strMessage;}
		}

		public string MessageID
		{
			get {return _strMessageID;}
		}

		public static LogEntry Parse(string log)
		{
			// A message that contains a tab splits into more than four fields, so the whole line
			// is rejected.
			string[] split = log.Split('\t');
			if (split.Length != 4)
				return null;

			try
			{
				// The "s" pattern is the sortable form yyyy-MM-ddTHH:mm:ss, with no fraction and
				// no offset.
				DateTime date         = DateTime.ParseExact(split[0], "s", CultureInfo.InvariantCulture);
				EventLogEntryType sev = (EventLogEntryType) Enum.Parse(typeof(EventLogEntryType), split[1]);
				string             msg = split[2];
				string        msgID = split[3];

				return new LogEntry(date, sev, msg, msgID);
			}
			catch (FormatException)
			{
				return null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
