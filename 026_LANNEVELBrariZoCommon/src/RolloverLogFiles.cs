/*
 * Manages a directory of daily log files named by date and tracks today's file. It rolls over to a
 * new file when the date changes and deletes files older than MaxLogs days.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	public abstract class RolloverLogFiles : RemoteCollection, IDisposable
	{
		private string _strLogFilePath;
		private RolloverLogFile _oCurrentLog;

		public RolloverLogFiles(string path)
		{
			_strLogFilePath = path;
		}

		protected void Initialize()
		{
			DateTime date;
			RolloverLogFile logFile;
			foreach(string file in Directory.GetFiles(this.Path, "*.log"))
			{
				try
				{
					// File names that do not parse as a date throw FormatException here and are
					// ignored.
					date = DateTime.ParseExact(System.IO.Path.GetFileNameWithoutExtension(file), RolloverLogFile.FILENAME_FORMAT, CultureInfo.InvariantCulture);
					logFile = CreateLogFile(date);
					if(date == DateTime.Now.Date)
					{
						_oCurrentLog = logFile;
					}
				}
				catch(FormatException)
				{}
			}

			if(_oCurrentLog == null)
			{
				_oCurrentLog = CreateLogFile(DateTime.Now.Date);
			}
			
			DeleteOldLogs();
			this.Sort();
		}

		protected abstract RolloverLogFile CreateLogFile(DateTime date);

		public string Path
		{
			get
			{
				return _strLogFilePath;
			}
		}

		public RolloverLogFile Current
		{
			get
			{
				if(_oCurrentLog.Date != DateTime.Now.Date)
				{
					_oCurrentLog = CreateLogFile(DateTime.Now.Date);
					DeleteOldLogs();
				}
				return _oCurrentLog;
			}
		}
		protected abstract int MaxLogs
		{
			get;
		}

		private void DeleteOldLogs()
		{
			// With MaxLogs 7 the cutoff is seven days before today, so a log dated eight days back
			// is deleted and one dated seven days back is kept.
			DateTime olddate = DateTime.Now.Date.Subtract(TimeSpan.FromDays(this.MaxLogs));
			// Iterating over a copy lets Remove run without disturbing the enumeration. The break
			// relies on the logs being ordered oldest first, which CompareTo by Date provides when
			// sorting.
			foreach(RolloverLogFile log in new ArrayList(this))
			{
				if(log.Date >= olddate)
				{
					break;
				}

				this.Remove(log);
				log.Delete();
			}
		}

		public void Dispose()
		{
			foreach(RolloverLogFile log in this)
			{
				log.Dispose();
			}
		}
	}
}
