/*
 * Keeps the list of newsgroups in a B+ tree on disk. Each key is the group ID as fixed-width hex
 * text, and each value is the group's fields serialized in a fixed order. The constructor migrates
 * an old-format file: it renames the file to ".old", creates a fresh tree and imports every group
 * through Update. Add, Update and Delete all run inside a WriterLock block. Update handles renames
 * in two steps: it closes the old group before the record is rewritten, then moves the files,
 * renames the group on each virtual server and repoints the article lookup. Delete removes the
 * record, strips the group from the lookup entries and deletes its files.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Serialization;
using LANNEVEL.Common.Storage;
using LANNEVEL.Common.Threading;

namespace LANNEVEL.BrariZo.Storage
{
	internal class NewsgroupDatabase : INewsgroupList, IEnumerable<Newsgroup>, IDisposable
	{
		/// <summary>
		/// Owner storage: it is passed into every Newsgroup built by ReadNewsgroup, and it supplies
		/// the settings, the article lookup and the closing of open groups.
		/// </summary>
		private TradIndex _oStorage;
		private BplusTreeBytes _oTree;
		private ReaderWriterLock _oLock;

		/// <summary>
		/// Width of every tree key. GetKey pads the hex ID to this many characters, and the same
		/// value is the key size given to Initialize.
		/// </summary>
		const int ID_KEY_SIZE	= 8;
		const int CACHE_SIZE	= 32;
		const int NODE_SIZE		= 512;

		// Group folders differ by letter case only where the file system does: not on Windows.
		static readonly StringComparer FolderNameComparer = Path.DirectorySeparatorChar == '\\' ? StringComparer.InvariantCultureIgnoreCase : StringComparer.Ordinal;

		public NewsgroupDatabase(TradIndex storage, string filename)
		{
			_oStorage = storage;
			_oLock = new ReaderWriterLock();

			string keyFile	= filename+".data";
			string oldFile	= filename+".old";
			bool bImport	= false;

			// A main file with no matching ".data" file is treated as the old format. Any earlier
			// ".old" file is deleted first so that File.Move does not fail on an existing target.
			if(File.Exists(filename) && !File.Exists(keyFile))
			{
				// if it is a file and does not have a matching .data file, just move it as it
				// is probably from an old version
				if (File.Exists(oldFile))
				{
					File.Delete(oldFile);
				}
				File.Move(filename, oldFile);
				bImport = true;
			}

			// After the move above the main file is gone, so an import always starts from a newly
			// initialized, empty tree.
			if (File.Exists(filename))
			{
				_oTree = BplusTreeBytes.ReOpen(filename, keyFile);
			}
			else
			{
				_oTree = BplusTreeBytes.Initialize(filename, keyFile, ID_KEY_SIZE, CultureInfo.InvariantCulture.LCID, CACHE_SIZE, NODE_SIZE);
			}

			if (bImport)
			{
				// The import runs only after the tree is open because Update writes into it. Each
				// group keeps its stored ID, since Update keys on newsgroup.ID.
				OldNewsgroupDatabase db = new OldNewsgroupDatabase(storage, new FileInfo(oldFile));
				((Paged)db).Open();
				foreach (Newsgroup group in db)
				{
					Update(group);
				}
				((Paged)db).Close();
			}
		}

		/// <summary>
		/// Returns the smallest ID with no key, counting up from 1, so IDs freed by Delete are
		/// reused. With keys for 1, 2 and 4 it returns 3. The work grows with the number of groups.
		/// </summary>
		private int GetNextID()
		{
			int id = 1;
			for (; _oTree.ContainsKey(GetKey(id)); id++) ;
			return id;
		}

		/// <summary>
		/// For example, ID 26 gives "1a", which is padded to "0000001a". GetID reverses this.
		/// </summary>
		private string GetKey(int id)
		{
			// Saved in base 16 to keep things tidy.
			return id.ToString("x").PadLeft(ID_KEY_SIZE, '0');
		}

		private string GetKey(Newsgroup newsgroup)
		{
			return GetKey(newsgroup.ID);
		}

		/// <summary>
		/// Reads a key back as hex, so "0000001a" gives 26.
		/// </summary>
		private int GetID(string key)
		{
			return Int32.Parse(key, NumberStyles.AllowHexSpecifier);
		}

		/// <summary>
		/// The write order here must match the read order in ReadNewsgroup field for field. Dates
		/// go through ToBinary, which keeps their DateTimeKind. Status is stored as a short and
		/// Type as an int.
		/// </summary>
		private byte[] GetValue(Newsgroup newsgroup)
		{
			byte[] result;
			using (MemoryStream ms = new MemoryStream())
			{
				Paged.WriteString(ms, newsgroup.Name);
				Paged.WriteString(ms, newsgroup.Description);
				Paged.WriteString(ms, newsgroup.FriendlyName);
				Paged.WriteInt(ms, newsgroup.ArticleCount);
				Paged.WriteLong(ms, newsgroup.Created.ToBinary());
				Paged.WriteInt(ms, newsgroup.FirstMessageID);
				Paged.WriteLong(ms, newsgroup.LastMessageDate.ToBinary());
				Paged.WriteInt(ms, newsgroup.LastMessageID);
				Paged.WriteShort(ms, (short)newsgroup.Status);
				Paged.WriteInt(ms, (int)newsgroup.Type);
				result = ms.ToArray();
			}
			return result;
		}

		/// <summary>
		/// The ID is not in the value; the caller passes the one decoded from the key.
		/// </summary>
		private Newsgroup ReadNewsgroup(int id, byte[] value)
		{
			string name;
			string description;
			string friendlyname;
			int articles;
			DateTime created;
			int firstmessage;
			DateTime lastmessage;
			int lastmessageid;
			GroupStatus status;
			NewsgroupType grouptype;

			using (MemoryStream ms = new MemoryStream(value))
			{
				ms.Position	= 0;
				name		= Paged.ReadString(ms);
				description	= Paged.ReadString(ms);
				friendlyname= Paged.ReadString(ms);
				articles	= Paged.ReadInt(ms);
				created		= DateTime.FromBinary(Paged.ReadLong(ms));
				firstmessage= Paged.ReadInt(ms);
				lastmessage	= DateTime.FromBinary(Paged.ReadLong(ms));
				lastmessageid= Paged.ReadInt(ms);
				status		= (GroupStatus)Paged.ReadShort(ms);
				grouptype	= (NewsgroupType)Paged.ReadInt(ms);
			}

			return new Newsgroup(_oStorage, id, name, description, 
				firstmessage, lastmessageid, created, status, articles, lastmessage, friendlyname, grouptype);
		}

		private void RenameNewsgroup(string oldName, Newsgroup newsgroup)
		{
			string oldPath = ((TradIndexSettings)_oStorage.Settings).Locations.GetNewsgroupPath(oldName);
			string newPath = ((TradIndexSettings)_oStorage.Settings).Locations.GetNewsgroupPath(newsgroup.Name);

			// Files are only moved when the folder name changes: on Windows not for a case-only
			// rename, which maps to the same folder.
			if (FolderNameComparer.Compare(oldName, newsgroup.Name) != 0)
			{
				// move the files to the new location
				foreach (string fileName in Directory.GetFiles(oldPath))
				{
					File.Move(fileName, Path.Combine(newPath, Path.GetFileName(fileName)));
				}
			}

			// force a reload on all servers
			foreach (VirtualServer server in CoreService.Current.VirtualServerCache)
			{
				((NewsgroupList)_oStorage.GetVirtualServerNewsgroupList(server)).
					Rename(oldName, newsgroup.Name);
			}

			// update the article lookup table
			using(INewsgroupStorage storage = _oStorage.Open(newsgroup))
			{
				using (IOverviewStorage ov = storage.OpenOverview())
				{
					foreach (Overview overview in ov.GetOverview(newsgroup.FirstMessageID, newsgroup.LastMessageID))
					{
						string messageId = Encoding.UTF8.GetString(overview.MessageID);

						ArticleIndex[] indexes = _oStorage.ArticleLookup.FindArticle(messageId);

						if (indexes != null && indexes.Length > 0)
						{
							for(int i = 0; i < indexes.Length; i++)
							{
								ArticleIndex index = indexes[i];
								if (index.Newsgroup == oldName)
								{
									index.Newsgroup = newsgroup.Name;
									indexes[i] = index;

									_oStorage.ArticleLookup.DeleteArticle(messageId);
									_oStorage.ArticleLookup.StoreArticle(messageId, indexes);
								}
							}
						}
					}
				}
			}
		}

		#region INewsgroupList Members

		/// <summary>
		/// Overwrites any ID the caller set with the lowest free ID, then stores the group through
		/// Update.
		/// </summary>
		public void Add(Newsgroup newsgroup)
		{
			using(new WriterLock(_oLock))
			{
				newsgroup.ID = GetNextID();
				Update(newsgroup);
			}
		}

		public void Delete(Newsgroup newsgroup)
		{
			using(new WriterLock(_oLock))
			{
				// The record is removed and committed before the lookup cleanup, so the group is
				// gone from the list even if a later step throws.
				string key = GetKey(newsgroup);
				_oTree.RemoveKey(key);
				_oTree.Commit();

				
				using (INewsgroupStorage storage = newsgroup.Storage.Open(newsgroup))
				{
					using (IOverviewStorage overview = storage.OpenOverview())
					{
						// Walks every overview entry of the group, using the full index range
						// rather than the group's first and last IDs.
						foreach (Overview ov in overview.GetOverview(1, int.MaxValue))
						{
							string messageId = Overview.GetHeaderString(ov.MessageID);

							ArticleIndex[] indexes = newsgroup.Storage.ArticleLookup.FindArticle(messageId);

							if (indexes != null && indexes.Length > 0)
							{
								for(int i = 0; i < indexes.Length; i++)
								{
									ArticleIndex index = indexes[i];
									// Only the first entry that names this group is removed for
									// each message. With entries [A, B, C] and a match at i = 1, j
									// = 0 maps to k = 0 and j = 2 maps to k = 1, which gives [A,
									// C]. A message whose only entry is this group loses its
									// lookup record entirely.
									if (index.Newsgroup == newsgroup.Name)
									{
										if (indexes.Length == 1)
										{
											newsgroup.Storage.ArticleLookup.DeleteArticle(messageId);
										}
										else
										{
											ArticleIndex[] newIndexes = 
												new ArticleIndex[indexes.Length - 1];

											for(int j = 0; j < indexes.Length; j++)
											{
												if (j != i)
												{
													int k = (j < i) ? j : j - 1;
													newIndexes[k] = indexes[j];
												}
											}
											newsgroup.Storage.ArticleLookup.StoreArticle(messageId, newIndexes);
										}
										break;
									}
								}
							}
						}
					}
				}

				// The group is closed before its files are deleted. A file that fails to delete is
				// skipped so the rest are still tried, and the folder itself stays.
				_oStorage.CloseNewsgroup(newsgroup.Name);

				// delete files inside the directory
				foreach (string file in Directory.GetFiles(((TradIndexSettings)_oStorage.Settings).Locations.GetNewsgroupPath(newsgroup.Name)))
				{
					try
					{
						File.Delete(file);
					}
					catch {}
				}
			}
		}

		/// <summary>
		/// Inserts the record, or overwrites it when the ID already has a key. Only an existing
		/// record can trigger the rename path.
		/// </summary>
		public void Update(Newsgroup newsgroup)
		{
			using(new WriterLock(_oLock))
			{
				// If attempting to change the name of the group
				// close the newsgroup to force a rename
				string key = GetKey(newsgroup);

				string strOldName = null;

				if (_oTree.ContainsKey(key))
				{
					Newsgroup groupOld = ReadNewsgroup(newsgroup.ID, _oTree[key]);
					// Renames compare names as folder names (FolderNameComparer). The old group is
					// closed before the tree is rewritten, then files and lookups move afterwards.
					if (FolderNameComparer.Compare(newsgroup.Name, groupOld.Name) != 0)
					{
						// Close so it reopens with a different name
						strOldName = groupOld.Name;
						_oStorage.CloseNewsgroup(strOldName);
					}
				}

				_oTree[key] = GetValue(newsgroup);
				_oTree.Commit();

				// we changed the name, so
				// move files on disk, update lookup table
				if (strOldName != null)
				{
					RenameNewsgroup(strOldName, newsgroup);
				}
			}
		}

		#endregion

		#region IEnumerable<Newsgroup> Members

		/// <summary>
		/// The lock block wraps the yields, so the lock is held from the first MoveNext until the
		/// loop ends or the enumerator is disposed. Keys are visited in tree order, each value is
		/// read as it is reached, and keys with a null value are skipped.
		/// </summary>
		public IEnumerator<Newsgroup> GetEnumerator()
		{
			using(new WriterLock(_oLock))
			{
				// List is not buffered as it can become
				// quite long, possibly causing memory problems.
				string key = _oTree.FirstKey();
				while (key != null) 
				{
					byte[] value = _oTree[key];
					if (value != null)
					{
						Newsgroup newsgroup = ReadNewsgroup(GetID(key), value);
						yield return newsgroup;
					}
					key = _oTree.NextKey(key);
				}
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Shuts the tree down once; a second call does nothing because the field is null.
		/// </summary>
		public void Dispose()
		{
			if (_oTree != null)
			{
				_oTree.Shutdown();
				_oTree = null;
			}
		}

		#endregion
	}
}
