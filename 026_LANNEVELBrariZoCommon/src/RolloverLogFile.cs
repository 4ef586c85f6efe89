using System;
using System.Globalization;
using System.IO;
using System.Threading;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// One day's log file, opened lazily for appending and guarded so writes and whole-file reads
	/// do not overlap.
	/// </summary>
	public abstract class RolloverLogFile : MarshalByRefObject, IDisposable, IComparable
	{
		internal const string FILENAME_FORMAT = "yyyy-MM-dd";
		private RolloverLogFiles _oLogFiles;
		private DateTime _dtDate;
		private FileStream _oFile;
		private StreamWriter _oWriter;
		private ReaderWriterLock _oLock;

		private object _oSyncLock;

		public RolloverLogFile(RolloverLogFiles logFiles, DateTime date) : base()
		{
			_oLogFiles = logFiles;
			_dtDate = date;
			_oLock = new ReaderWriterLock();
			_oSyncLock = new object();
		}

		public void Dispose()
		{
			if(_oWriter != null)
			{
				_oWriter.Close();
				_oWriter = null;
			}
			if(_oFile != null)
			{
				_oFile.Close();
				_oFile = null;
			}
		}

		public DateTime Date
		{
			get
			{
				return _dtDate;
			}
		}

		public string FileName
		{
			get
			{
				string filename = _dtDate.ToString(RolloverLogFile.FILENAME_FORMAT, CultureInfo.InvariantCulture) + ".log";
				return Path.Combine(_oLogFiles.Path, filename);
			}
		}

		private void Initialize()
		{
			// The lock makes the lazy open happen once even when several threads write the first
			// entry together.
			lock(_oSyncLock)
			{
				if(_oWriter == null)
				{
					// Open the file in append mode, but pass FileShare.Read so that remoting clients can access the file without messing up the append position.
					_oFile = new FileStream(this.FileName, FileMode.Append, FileAccess.Write, FileShare.Read);
					// Wrap the log file in a StreamWriter to make writing simpler.
					_oWriter = new StreamWriter(_oFile);
				}
			}
		}

		protected abstract object Parse(string contents);

		/// <summary>Writes an arbitrary string to the current log file in a thread-safe manner.</summary>
		/// <param name="entry">The string to write to the log file.
		/// </param>
		protected void WriteEntry(string entry)
		{
			Initialize();

			// AcquireWriterLock throws ApplicationException on timeout, which the catch below
			// turns into a silently dropped entry.
			try
			{
				// Wait up to a second for the file to become available.
				_oLock.AcquireWriterLock(TimeSpan.FromSeconds(1));
				try
				{
					// Write the log entry to the file.
					_oWriter.WriteLine(entry);
					_oWriter.Flush();
				}
				finally
				{
					// Release the lock.
					_oLock.ReleaseWriterLock();
				}
			}
			catch(ApplicationException)
			{
				// We timed out waiting for the lock, just skip to next one.
			}
		}

		/// <summary>Reads the contents of the current log file in a thread-safe manner.</summary>
		/// <returns>A string containing a snapshot of the contents of the file.
		/// </returns>
		public string Read()
		{
			// The reader lock is taken outside the try, so a timeout throws to the caller instead
			// of reaching the finally's release.
			_oLock.AcquireReaderLock(TimeSpan.FromSeconds(1));
			try
			{
				// FileShare.ReadWrite is needed because the writer still holds the file open for
				// appending.
				using(FileStream fileStream = new FileStream(this.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					StreamReader readerStream = new StreamReader(fileStream);
					string str = readerStream.ReadToEnd();
					readerStream.Close();
					return str;
				}
			}
			catch(FileNotFoundException)
			{
				return string.Empty;
			}
			finally
			{
				_oLock.ReleaseReaderLock();
			}
		}


		public RemoteCollection GetContents()
		{
			return GetContents(int.MaxValue);
		}

		public RemoteCollection GetContents(int maxEntries)
		{
			return GetContents(0, maxEntries);
		}

		/// <summary>
		/// Returns entries newest first: it skips firstEntry of the newest lines, then parses up to
		/// maxEntries of the rest; lines that parse to null are dropped.
		/// </summary>
		public RemoteCollection GetContents(int firstEntry, int maxEntries)
		{
			RemoteCollection coll = new RemoteCollection();

			System.Collections.Generic.LinkedList<string> matchedLines = new System.Collections.Generic.LinkedList<string>();
			
			if(!File.Exists(this.FileName))
			{
				return coll;
			}
			using(TextReader reader = new StreamReader(new FileStream(this.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				string line;
				int lineNumber = 0;
				while(true)
				{
					line = reader.ReadLine();

					if(line == null)
					{
						break;
					}
					// Only a blank first line is skipped, and it is not counted as line zero.
					if(lineNumber == 0 && line.Length == 0)
					{
						continue;
					}

					// Keeps a window of the newest maxEntries + firstEntry lines; with 0 and 10,
					// at most 10 lines are held at once.
					matchedLines.AddFirst(line);
					if(matchedLines.Count == maxEntries + firstEntry + 1)
					{
						matchedLines.RemoveLast();
					}

					lineNumber++;
				}
			}

			object o;
			foreach(string line in matchedLines)
			{
				if(firstEntry > 0)
				{
					firstEntry--;
					continue;
				}
				
				o = Parse(line);

				if(o != null)
				{
					coll.Add(o);
				}
			}
			return coll;
		}

		internal void Delete()
		{
			// Closes the writer first so the file handle is released before deletion.
			Dispose();
			File.Delete(this.FileName);
		}

		/// <summary>
		/// Non-log objects compare as equal, leaving their order to the sort.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj is RolloverLogFile)
			{
				return this.Date.CompareTo(((RolloverLogFile)obj).Date);
			}
			return 0;
		}
	}
}
