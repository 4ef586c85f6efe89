/*
 * Manages one fixed-size file that holds many article records behind an offset table. The file
 * starts with the end position, the table capacity and that many Int32 slots: sorted used offsets,
 * then Int32.MaxValue for empty ones. Record data follows. ReserveSpace picks an offset, wrapping
 * to zero when the tail is too small and deleting any article whose record it overwrites. Write
 * then stores the record there and rewrites the table, Read finds a record by its offset key, and
 * a ReaderWriterLock orders these calls across threads.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Threading;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Database.LAFS
{
	public class Block
	{
		private	const int	BLOCK_SIZE = 10485760;

		private	Region				_oRegion;
		private	string				_strFileName;
		private	string				_strFullFileName;
		private	string				_strID;
		private	int					_iEnd;
		private	int					_iMaxArticles;
		private	ArrayList			_oOffsets;
		private	FileStream			_oFile;
		private	BinaryWriter		_oWriter;
		private	BinaryReader		_oReader;
		private	ReaderWriterLock	_oLock;
		private	bool				_bRequireNewConnection;
		private	bool				_bModified;

		internal Block(Region region, string fileName)
		{
			_oRegion = region;
			_strFileName = fileName;
			_strFullFileName = Path.Combine(region.Path, fileName);
			_strID = Path.GetFileNameWithoutExtension(fileName);

			// FileShare.Read lets Read open extra read-only streams on this file while this stream
			// keeps write access.
			_oFile	= new FileStream(_strFullFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			_oWriter = new BinaryWriter(_oFile);
			_oReader = new BinaryReader(_oFile);
			_oLock = new ReaderWriterLock();
			_iEnd = 0;
			_oOffsets = new ArrayList();

			// An empty file is laid out from scratch; any other file is read back as an existing
			// block.
			if (_oFile.Length == 0)
			{
				Initialize();
			}
			else
			{
				Load();
			}
		}

		#region Properties

		public	string	ID
		{
			get
			{
				return _strID;
			}
		}

		public	string	FileName
		{
			get
			{
				return _strFileName;
			}
		}

		#endregion

		#region Initialization Methods

		private void Initialize()
		{
			_oWriter.Write(_iEnd);
			// Table capacity assumes each article takes at least MinArticleSize bytes, with a
			// floor of 1024; a MinArticleSize of 2048 gives 10485760 / 2048 = 5120 slots.
			_iMaxArticles = BLOCK_SIZE / Math.Max(_oRegion.MinArticleSize, 1024);
			_oWriter.Write(_iMaxArticles);
			for (int i = 0; i < _iMaxArticles; i++)
			{
				_oWriter.Write(Int32.MaxValue);
			}
			// Writing the whole zeroed data area gives the file its full size at creation.
			byte[] data = new byte[BLOCK_SIZE];
			_oWriter.Write(data);
			data = null;
		}

		private	void Load()
		{
			_iEnd = _oReader.ReadInt32();
			_iMaxArticles = _oReader.ReadInt32();
			// Empty slots hold Int32.MaxValue and are dropped, so _oOffsets keeps only used
			// offsets, in the sorted order WriteIndex wrote them.
			using (MemoryStream stream = new MemoryStream(_oReader.ReadBytes(_iMaxArticles * sizeof(Int32))))
			{
				using (BinaryReader streamReader = new BinaryReader(stream))
				{
					for (int i = 0; i < _iMaxArticles; i++)
					{
						Int32 tmp = streamReader.ReadInt32();
						if (tmp != Int32.MaxValue)
						{
							_oOffsets.Add(tmp);
						}
					}
				}
			}
		}


		#endregion

		private int HeaderSize
		{
			// Two Int32 fields plus one per slot; with 5120 slots this is 8 + 20480 = 20488 bytes,
			// which is added to every record offset.
			get { return (8 + (_iMaxArticles * 4)); }
		}

		/// <summary>
		/// Returns the data offset for a record of space bytes, or -1 when space exceeds the block.
		/// It reserves at _iEnd while room remains and at 0 otherwise, so older records get
		/// overwritten in file order.
		/// </summary>
		internal int ReserveSpace(int space)
		{
			_oLock.AcquireWriterLock(-1);
			try
			{
				if (space > BLOCK_SIZE)
				{
					return -1;
				}
				int	reserve = _iEnd;
				if (space > ((int) BLOCK_SIZE - _iEnd))
				{
					reserve = 0;
				}
				// BinarySearch returns the complement of the insertion point when reserve is
				// absent; a point past the end leaves pos negative, so the loop is skipped and
				// reserve is appended.
				int	pos = _oOffsets.BinarySearch(reserve);
				if (pos < 0 && ~pos != _oOffsets.Count)
				{
					pos = ~pos;
				}
				// Each record starting inside the new range is dropped from the table, and the
				// article whose key opens that record is deleted. Example: reserve 0 and space
				// 3000 remove entries at 0 and 1500 but keep 3000.
				while (pos > -1 && pos < _oOffsets.Count && (int)_oOffsets[pos] < reserve + space)
				{
					int	oldOffset = (int) _oOffsets[pos];
					_oFile.Seek(oldOffset + HeaderSize, SeekOrigin.Begin);
					int	len = _oReader.ReadInt32();
					// Keys longer than 255 bytes are not read, though the entry is still removed.
					if (len <= 255)
					{
						byte[]	key = _oReader.ReadBytes(len);
						string	strKey = Encoding.UTF8.GetString(key);
						NewsArticle	article = LANNEVEL.BrariZo.Common.CoreService.Current.VirtualServerCache.MainServer.Articles[strKey];
						if (article != null)
						{
							article.Delete();
						}
					}
					_oOffsets.RemoveAt(pos);
				}
				if (pos > -1)
				{
					_oOffsets.Insert(pos, reserve);
				}
				else
				{
					_oOffsets.Add(reserve);
				}
				// The table reaches disk only at the next Write or Close.
				_iEnd = reserve + space;
				_bModified = true;
				return reserve;
			}
			finally
			{
				_oLock.ReleaseWriterLock();
			}
		}

		internal string Write(byte[] id, byte[] data, int offset)
		{
			_oLock.AcquireWriterLock(-1);
			try
			{
				// Record layout is id length, id bytes, data length, data; the returned key is the
				// offset as decimal text.
				_oWriter.Seek(offset + HeaderSize, SeekOrigin.Begin);
				_oWriter.Write(id.Length);
				_oWriter.Write(id);
				_oWriter.Write(data.Length);
				_oWriter.Write(data);
				// WriteIndex takes the writer lock again on this thread, which ReaderWriterLock
				// allows.
				WriteIndex();
				string key = offset.ToString();
				return key;
			}
			finally
			{
				_oLock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Returns the data bytes for a key made by Write. It returns null when the key is not a
		/// number or when no record starts at that offset, and only the second case is logged.
		/// </summary>
		internal byte[] Read(string key)
		{
			_oLock.AcquireReaderLock(-1);
			try
			{
				int offset = Int32.Parse(key);
				int pos = _oOffsets.BinarySearch(offset);
				if (pos > -1)
				{

					FileStream	file;
					BinaryReader reader;

					// Only one reader at a time uses the shared stream; any others open their own
					// read-only stream, which the finally block below closes.
					lock (this)
					{
						if (_bRequireNewConnection)
						{
							file = new FileStream(_strFullFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
							reader = new BinaryReader(file);
						}
						else
						{
							file = _oFile;
							reader = _oReader;
							_bRequireNewConnection = true;
						}
					}

					try
					{
						// Skips the id, whose length is the first Int32, then reads the data
						// length and the data.
						file.Seek(offset + HeaderSize, SeekOrigin.Begin);
						int	len = reader.ReadInt32();
						file.Seek(len, SeekOrigin.Current);
						len = reader.ReadInt32();

						byte[] msgBody = reader.ReadBytes(len);
						return msgBody;
					}
					finally
					{
						lock (this)
						{
							if (file == _oFile)
							{
								_bRequireNewConnection = false;
							}
							else
							{
								reader.Close();
								file.Close();
							}
						}
					}
				}

				CoreService.Current.LogError(string.Format("Message body with LAFS key {0} appears to be missing from block {1}", key, ID), System.Diagnostics.EventLogEntryType.Error, LANNEVEL.BrariZo.Common.FailureTypes.LAFSError, LANNEVEL.BrariZo.Common.FailureCategories.Database);
			}
			catch (FormatException)
			{
			}
			finally
			{
				_oLock.ReleaseReaderLock();
			}
			return null;
		}

		private void WriteIndex()
		{
			_oLock.AcquireWriterLock(-1);
			try
			{
				// Only ReserveSpace sets _bModified and nothing clears it, so after the first
				// reservation every call rewrites the whole table.
				if (_bModified)
				{
					_oWriter.Seek(0, SeekOrigin.Begin);
					_oWriter.Write(_iEnd);
					_oWriter.Write(_iMaxArticles);
					foreach (int i in _oOffsets)
					{
						_oWriter.Write(i);
					}
					for (int i = _oOffsets.Count; i < _iMaxArticles; i++)
					{
						_oWriter.Write(Int32.MaxValue);
					}
				}
			}
			finally
			{
				_oLock.ReleaseWriterLock();
			}
		}

		internal void Close()
		{
			WriteIndex();
			_oWriter.Close();
			_oReader.Close();
			_oFile.Close();
		}

		internal int RemainingSpace
		{
			get
			{
				// A full table whose last entry lies before _iEnd counts as no space left, even
				// when bytes remain.
				if ((_oOffsets.Count == _iMaxArticles) && (_iEnd > (int)_oOffsets[_iMaxArticles - 1]))
				{
					return 0;
				}
				return (int) BLOCK_SIZE - _iEnd;
			}
		}

		internal int UsedSpace
		{
			get
			{
				return (int)BLOCK_SIZE - RemainingSpace;
			}
		}
	}
}
