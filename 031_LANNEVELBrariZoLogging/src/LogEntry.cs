/*
 * Turns one tab-separated activity-log line back into a read-only record of its eight fields.
 * Parse checks the field count, converts the timestamp and the two enum columns, and returns null
 * on any malformed line instead of throwing. LogFile writes the columns in the same order that
 * Parse reads them.
 */
using System;
using System.Globalization;
using System.Diagnostics;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Logging
{
	/// <summary>
	/// Deriving from MarshalByRefObject means callers in another application domain reach an
	/// instance by reference instead of getting a copy.
	/// </summary>
	public class LogEntry : MarshalByRefObject
	{
		private DateTime _dtDate;
		private EventLogEntryType _eSeverity;
		private LogType _eType;
		private string _strIPAddress;
		private string _strHost;
		private string _strCommand;
		private string _strMessageID;
		private string _strResponse;

		/// <summary>
		/// Private, so Parse is the only way to create an entry.
		/// </summary>
		private LogEntry(DateTime date, EventLogEntryType severity, LogType type, string ipAddress, string host, string command, string messageID, string response)
		{
			_dtDate = date;
			_eSeverity = severity;
			_eType = type;
			_strIPAddress = ipAddress;
			_strHost = host;
			_strCommand = command;
			_strMessageID = messageID;
			_strResponse = response;
		}

		public DateTime Date
		{
			get { return _dtDate; }
		}

		public EventLogEntryType Severity
		{
			get { return _eSeverity; }
		}

		public LogType Type
		{
			get { return _eType; }
		}

		public string IPAddress
		{
			get { return _strIPAddress; }
		}

		public string Host
		{
			get { return _strHost; }
		}

		public string Command
		{
			get { return _strCommand; }
		}

		public string MessageID
		{
			get { return _strMessageID; }
		}

		public string Response
		{
			get { return _strResponse; }
		}

		public static LogEntry Parse(string log)
		{
			// A field that held its own tab would add a column, so the writer replaces tabs inside
			// fields with spaces.
			string[] line = log.Split(new char[] { '\t' });

			// Eight fields means exactly seven tabs. An empty string splits into one element, so
			// it returns null.
			if (line.Length != 8)
			{
				return null;
			}

			try
			{
				// The "s" pattern is yyyy-MM-ddTHH:mm:ss, which is the same format LogFile uses
				// when it writes the timestamp.
				DateTime dateTime = DateTime.ParseExact(line[0], "s", CultureInfo.InvariantCulture);
				// Enum.Parse matches the names that ToString wrote. An unknown name throws
				// ArgumentException, which is caught below.
				EventLogEntryType severity = (EventLogEntryType) Enum.Parse(typeof(EventLogEntryType), line[1]);
				LogType type = (LogType) Enum.Parse(typeof(LogType), line[2]);
				string ip = line[3];
				string host = line[4];
				string command = line[5];
				string messageID = line[6];
				string response = line[7];

				return new LogEntry(dateTime, severity, type, ip, host, command, messageID, response);
			}
			catch (FormatException)
			{
				// A timestamp that does not match the pattern ends up here.
				return null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// These names are stored as text in the third column, so renaming a member stops older lines
	/// from parsing.
	/// </summary>
	public enum LogType
	{
		Connect,
		Request,
		Disconnect
	}
}
