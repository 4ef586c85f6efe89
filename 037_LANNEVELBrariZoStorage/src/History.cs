using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using LANNEVEL.Common;
using LANNEVEL.Common.Cryptography;
using LANNEVEL.Common.Encoding;
using LANNEVEL.Common.IO;
using LANNEVEL.Common.Threading;
using LANNEVEL.Common.Serialization;
using LANNEVEL.BrariZo.Common;

using LANNEVEL.Common.Storage;
using LANNEVEL.BrariZo.Storage.Cache;

namespace LANNEVEL.BrariZo.Storage
{
	/// <summary>
	/// Maps message IDs to their stored article locations in a B+ tree. Keys are the hex MD5 of the
	/// message ID.
	/// </summary>
	internal class History : MarshalByRefObject, IArticleIndexLookup, IDisposable 
	{
		private BplusTreeBytes _oTree;
		private ReaderWriterLock _oLock;
		
		/*
		 * Historically, the history list was a simple AVL tree. Unfortunately AVL trees
		 * when placed on disk are pretty damn slow due to the number of read/write/seek 
		 * operations. Therefore I've change the structure to a B+ tree which is quite a bit
		 * faster. Note this does not increase the performance when load time is taken into 
		 * account. However when storing the storing the history, we keep it in memory and we
		 * might need to access it frequently with storing/deleting articles. THerefore the 
		 * it might be better to keep this class as is, though the moving to the AVL tree will
		 * beomce more appearant with larger histories so there really are no arguments not to
		 * move as nothing is taken from the memory usage since the history still is in memory
		 * while processing anyway.
		*/
		
		public History(string filename)
		{
			_oLock = new ReaderWriterLock();
			
			// If the base file exists without its ".data" companion, it is taken to be the old
			// single-file format. It is renamed to ".old" and converted. Any earlier ".old" file
			// is overwritten.
			string filedata = filename + ".data";
			string fileold = filename + ".old";
			bool bConvert = false;
			if(File.Exists(filename) && !File.Exists(filedata))
			{
				//rename old file and create new one
				if(File.Exists(fileold))
					File.Delete(fileold);
				File.Move(filename, fileold);
				bConvert = true;
			}
			
			if(File.Exists(filename))
			{
				// After the rename above, this branch only sees files already in the new format.
				_oTree = BplusTreeBytes.ReOpen(filename, filedata);
			}
			else
			{
				// Key length 32 fits exactly the 32 hex characters of an MD5 digest.
				_oTree = BplusTreeBytes.Initialize(filename, filedata, 32, System.Globalization.CultureInfo.InvariantCulture.LCID, 32, 128);
			}
			
			if (bConvert)
			{
				OldHistory old = new OldHistory(fileold, true);
				//move all records
				foreach (KeyValuePair<string, ArticleIndex[]> one in old)
				{
					// Old keys are already hex-encoded MD5 digests, so they go in unchanged and
					// match what GetKey produces for new lookups.
					_oTree[one.Key] = Encoding.UTF8.GetBytes(new HistoryRecord(one.Value).Text);
				}
				
				// One commit covers the whole import, and the old file is closed only once that
				// commit has completed.
				_oTree.Commit();

				old.Dispose();
			}
		}
		
		private string GetKey (string messageid)
		{
			return MD5.HexEncodedHash(messageid, Encoding.ASCII);
		}
		
		#region IArticleIndexLookup Members
		
		public ArticleIndex[] FindArticle(string messageid)
		{
			string key = GetKey(messageid);
			
			// A writer lock is taken even for lookups, so finds and stores are fully serialised.
			using(new WriterLock(_oLock))
			{
				byte[] exist = _oTree.ContainsKey(key) ? _oTree[key] : null;
				
				// An unknown message ID gives an empty array, never null.
				if (exist == null)
					return new ArticleIndex[] {};
				
				HistoryRecord recrrd = new HistoryRecord(Encoding.UTF8.GetString(exist));
				return recrrd.Indexes;
			}
		}

		public void StoreArticle(string messageid, ArticleIndex[] indexes)
		{
			string key = GetKey(messageid);
			
			using(new WriterLock(_oLock))
			{
				HistoryRecord recrrd = new HistoryRecord(indexes);
				_oTree[key] = Encoding.UTF8.GetBytes(recrrd.Text);
				
				// Every store and delete commits at once, so each change reaches disk before the
				// lock is released.
				_oTree.Commit();
			}
		}
		
		public void DeleteArticle(string messageid)
		{
			
			string key = GetKey(messageid);
			
			using(new WriterLock(_oLock))
			{
				_oTree.RemoveKey(key);
				_oTree.Commit();				
			}
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			_oTree.Shutdown();
			_oTree = null;
		}

		#endregion
	}

	/// <summary>
	/// The old implementation of the History class. 
	/// Kept to import into the new version of history
	/// </summary>
	internal class OldHistory : MarshalByRefObject, IArticleIndexLookup, 
        IDisposable, IEnumerable <KeyValuePair <string, ArticleIndex[]>> 
	{
		private bool _bReadOnly;
	   	private SharedCacheBTree _oIndex;
		private System.Security.Cryptography.MD5 _oMD5;

		public OldHistory(string filename, bool readOnly)
		{  
			// Create the needed file of it does not exist
			_bReadOnly = readOnly;
			
			// if the file exists we can open it
			if(File.Exists(filename))
			{  
				_oIndex = new LANNEVEL.BrariZo.Storage.Cache.SharedCacheBTree(new FileInfo(filename));
			}
			else
			{  
				File.Create (filename).Close();

				// We can open it now :)
				_oIndex = new LANNEVEL.BrariZo.Storage.Cache.SharedCacheBTree(new FileInfo(filename));
  
				// Set the needed values
				_oIndex.PagedFileHeader.HeaderSize = 256;
				// Page and key sizes must be set before Create writes the header. The 20-byte key
				// limit holds a 16-byte digest.
				_oIndex.PagedFileHeader.PageSize = 128;
				_oIndex.PagedFileHeader.MaxKeySize = 20;
				_oIndex.Create();
			}
  
			_oIndex.Open();
			_oMD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
		}
  
		#region IArticleIndexLookup Members

		public ArticleIndex[] FindArticle(string messageid)
		{
			Value oLink = _oIndex.ReadValue(GetKey(messageid), false);
			
			if(oLink == null)
			{
				return new ArticleIndex[] {};
			}

			string strLinks = oLink.ToString();
			HistoryRecord oRecord = new HistoryRecord (strLinks );
			
			return oRecord.Indexes;
		}

		public void StoreArticle(string messageid, ArticleIndex[] indexes)
		{
			HistoryRecord oRecord = new HistoryRecord(indexes);
			_oIndex.AddValue(GetKey(messageid), new Value(oRecord.Text));
			_oIndex.Flush();
		}

		public void DeleteArticle(string messageid)
		{
			_oIndex.RemoveValue(GetKey(messageid));
		}
  
		private Key GetKey(string messageid)
		{
			byte[] id = System.Text.UTF8Encoding.UTF8.GetBytes(messageid);
			// The hash object is shared by all callers, and each hash is computed under a lock on
			// it.
			lock(_oMD5)
			{
				id = _oMD5.ComputeHash(id);
			}
			return new Key(id);
		}
		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			_oIndex.Flush ();
			_oIndex.Close();
		}

		#endregion

         #region IEnumerable <KeyValuePair<string,ArticleIndex[]>> Members

         public IEnumerator <KeyValuePair <string, ArticleIndex[]>> GetEnumerator()
         {
             Value key = new Value("");
             long lPage;

             do
             {
                 key = _oIndex.NextKey(key, out lPage);

                 if (key == null)
                 {
                     break;
                 }

                 // The stored key is raw digest bytes. Hex encoding gives the same string form the
                 // newer index uses as its key.
                 string strKey = HexEncoder.ToHexString(key.Data, 0, key.Length);
                 // Our key is an MD5 already in the database

                 Value value = _oIndex.ReadValue(lPage);
                 
                 string strLinks = value.ToString();
				 HistoryRecord oRecord = new HistoryRecord (strLinks );
				
                 yield return new KeyValuePair<string, ArticleIndex[]>(strKey, oRecord.Indexes);
                 
             } while (key != null);
         }

         #endregion
         #region IEnumerable Members

         IEnumerator IEnumerable.GetEnumerator()
         {
             return GetEnumerator();
         }

         #endregion
	}
}
