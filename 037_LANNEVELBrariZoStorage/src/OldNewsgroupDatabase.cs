/*
 * Stores each newsgroup in a shared-cache B-tree, keyed by its name, with the rest of its fields
 * packed into the value. The page position returned when a record is added becomes the group's ID,
 * and later in-place updates use that ID. Update rewrites the record in place when the name is
 * unchanged. After a rename it re-adds the record under the new name, moves the group's files,
 * renames the group in each virtual server's list, and rewrites the group name inside every
 * affected article-history record. Enumeration walks the keys in tree order and rebuilds each
 * Newsgroup from its key and value.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;  
using System.Text;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.Common.Storage;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Storage
{
	internal class OldNewsgroupDatabase : Cache.SharedCacheBTree, INewsgroupList
	{
		/// <summary>
		/// Owning index: supplies the storage settings, newsgroup opening and closing, and the
		/// article lookup, and is passed into each Newsgroup built here.
		/// </summary>
		public TradIndex _oStorage;
		
		public OldNewsgroupDatabase(TradIndex storage)
		{
			_oStorage = storage;
  			Sync = true;
		}
  
		public OldNewsgroupDatabase(TradIndex storage, FileInfo file) : base(file)
		{
			_oStorage = storage;
  			Sync = true;
		}

		/// <summary>
		/// The 255 key size is set again after a successful open so lookups use the same key limit
		/// that Create writes.
		/// </summary>
		public override bool Open()
		{
			bool ret = base.Open();
			  
			if(ret)
			{  
				 PagedFileHeader.MaxKeySize = 255;
			}
  
			return ret;
		}

		/// <summary>
		/// Header values must be set before base.Create so they are stored in the new file.
		/// </summary>
		public override bool Create()
		{
			PagedFileHeader.MaxKeySize = 255;
			PagedFileHeader.PageSize = 512;
			return base.Create ();
		}

		#region INewsgroupList Members

		/// <summary>
		/// AddValue returns the record's page position, which is narrowed to int and becomes the
		/// group's ID; Update later uses that ID with GetPage and WriteValue.
		/// </summary>
		public void Add(Newsgroup newsgroup)
		{
			long id = AddValue(GetKey(newsgroup), GetValue(newsgroup));
			Flush();
			newsgroup.ID = (int)id;
		}

		public void Delete(Newsgroup newsgroup)
		{
			DeleteValue(GetKey(newsgroup));
			Flush();
		}

		/// <summary>
		/// The page at the group's ID still holds the old key. If it equals the current name, only
		/// the value is rewritten; otherwise the group is treated as renamed.
		/// </summary>
		public void Update(Newsgroup newsgroup)
		{
			// We check to see if the key had not been changed
			
			Page pg = GetPage(newsgroup.ID);
			
			if(((Value) pg.Key).Equals(GetKey(newsgroup)))
			{  
				WriteValue((int)newsgroup.ID, GetValue(newsgroup));
			}
			else 
			{
				// Key has been changed, we need to re-add it and delete the old one
				string strOldGroup = pg.Key.ToString();
				DeleteValue(pg.Key);
				// The old group is closed before its files are moved away.
				_oStorage.CloseNewsgroup(strOldGroup);
				// Add stores the record on a new page and overwrites newsgroup.ID with that page
				// position.
				Add(newsgroup);

				// Now move stuff on disk
				string strDir = ((TradIndexSettings)_oStorage.Settings).Locations.GetNewsgroupPath(strOldGroup);
				string strNewDir = ((TradIndexSettings)_oStorage.Settings).Locations.GetNewsgroupPath(newsgroup.Name);
				
				// Only need to move the files when the newgroup name is different on
				// disk (we don't care about the casing)
				if(StringComparer.InvariantCultureIgnoreCase.Compare(strOldGroup, newsgroup.Name) != 0)
				{
					foreach(string strFile in Directory.GetFiles(strDir))
					{
						File.Move (strFile, Path.Combine (strNewDir, Path.GetFileName (strFile)));
					}
				}
				
				// Each virtual server in the cache keeps its own newsgroup list, so the rename is
				// applied to every one of them.
				foreach(VirtualServer  server in CoreService.Current.VirtualServerCache)
				{
					((NewsgroupList)_oStorage.GetVirtualServerNewsgroupList(server)).Rename(strOldGroup, newsgroup.Name);
				}
				
				// Now change the article index
				using(INewsgroupStorage storage = _oStorage.Open(newsgroup))
				using(IOverviewStorage overview = storage.OpenOverview())
				{
					// Each article from the first to the last message ID is looked up in the
					// history. Any index still naming the old group is changed, and the whole
					// array is written back by a delete followed by a store.
					foreach(Overview ov in overview.GetOverview(newsgroup.FirstMessageID, newsgroup.LastMessageID))
					{
						string strMessageID = Encoding.UTF8.GetString(ov.MessageID);
						
						ArticleIndex[] indexes = _oStorage.ArticleLookup.FindArticle(strMessageID);
						if(indexes != null && indexes.Length > 0)
						{
							for(int i = 0; i < indexes.Length; i++)
							{
								ArticleIndex index = indexes[i];
								
								if(index.Newsgroup == strOldGroup)
								{
									index.Newsgroup = newsgroup.Name;
									indexes[i] = index;
									_oStorage.ArticleLookup.DeleteArticle(strMessageID);
									_oStorage.ArticleLookup.StoreArticle(strMessageID, indexes);
								}
							}
						}
					}
				}
			}
			
			// A single flush covers both the in-place write and the rename branch.
			Flush();
		}

		[Conditional("DEBUG")]
		private void CheckCorrectID(Newsgroup newsgroup)
		{
		}
		
		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Starting from an empty key, NextKey returns the next key in tree order together with its
		/// page. That page becomes the ID, as it does in Add. A null key ends the walk.
		/// </summary>
		public IEnumerator<Newsgroup> GetEnumerator()
		{
			Value key = new Key(string.Empty);
			long lPage;
			
			do
			{
				key = NextKey(key, out lPage);
				
				if(key == null)
				{
					break;
				}
				
				Value data = ReadValue(lPage);
				
				yield return ReadNewsgroup((int)lPage, key, data);
				
			} while(key != null);
		}
		
		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
		
		private Key GetKey(Newsgroup newsgroup)
		{
			return new Key(newsgroup.Name);
		}

		/// <summary>
		/// The write order here is the on-disk layout, and ReadNewsgroup reads the fields back in
		/// the same order. DateTimes are stored as ToBinary longs.
		/// </summary>
		private Value GetValue(Newsgroup newsgroup)
		{
			Value ret;
			
			using(MemoryStream ms = new MemoryStream())
			{
				Paged.WriteString(ms, newsgroup.Description);
				Paged.WriteString(ms, newsgroup.FriendlyName);
				Paged.WriteInt(ms, newsgroup.ArticleCount);
				Paged.WriteLong(ms, newsgroup.Created.ToBinary());
				Paged.WriteInt(ms, newsgroup.FirstMessageID);
				Paged.WriteLong(ms, newsgroup.LastMessageDate.ToBinary());
				Paged.WriteInt(ms, newsgroup.LastMessageID);
				Paged.WriteShort(ms, (short)newsgroup.Status);
				Paged.WriteInt(ms, (int)(newsgroup.Type));
				
				ret = new Value(ms.ToArray());
			}
			
			return ret;
		}
		
		private Newsgroup ReadNewsgroup(int id, Value key, Value value)
		{
			string name;
			string strDescription;
			string strFriendlyName;
			int articles;
			long created;
			int firstMessage;
			long lastMessageDate;
			int lastMessageID;
			short status;
			int type;
			
			using(MemoryStream ms = new MemoryStream())
			{
				// Key bytes are decoded as UTF-8 to recover the group name.
				key.StreamTo(ms);
				name = Encoding.UTF8.GetString(ms.ToArray());
			}
			
			using(MemoryStream ms = new MemoryStream())
			{
				value.StreamTo(ms);
				
				ms.Seek(0, SeekOrigin.Begin);
				strDescription = Paged.ReadString(ms);
				strFriendlyName = Paged.ReadString(ms);
				articles = Paged.ReadInt(ms);
				created = Paged.ReadLong(ms);
				firstMessage = Paged.ReadInt(ms);
				lastMessageDate = Paged.ReadLong(ms);
				lastMessageID = Paged.ReadInt(ms);
				status = Paged.ReadShort(ms);

				// The type is the last field. A record with fewer than 4 bytes left after status
				// gets type 0.
				if(ms.Position <= ms.Length - 4)
				{
					type = Paged.ReadInt(ms);
				}
				else
				{
					type = 0;
				}
			}

			return new Newsgroup(_oStorage, id, name, strDescription, firstMessage, lastMessageID, DateTime.FromBinary(created), (GroupStatus)status, articles, DateTime.FromBinary(lastMessageDate), strFriendlyName, (NewsgroupType)type);
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
