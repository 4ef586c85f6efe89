/*
 * Stores virtual server definitions in a byte-valued B+ tree keyed by a fixed-width hex ID, and
 * migrates data from the older name-keyed BTree format on first open. VirtualServerDatabase
 * serializes each server's four strings into one record and guards its public operations with a
 * writer lock. OldVirtualServerDatabase is opened during conversion, its enumeration feeding
 * Update in the new store. Each Add, Update or Delete commits before returning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace LANNEVEL.BrariZo.Storage
{
	class VirtualServerDatabase : LANNEVEL.BrariZo.Common.IVirtualServerList
	{
		public VirtualServerDatabase(string filename)
		{
			_oLock = new System.Threading.ReaderWriterLock();
			string sNewFile = filename + ".data";
			string sOldFile = filename + ".old";
			bool bConvert = false;
			// A main file without its .data companion is taken as the old format: it is renamed to
			// .old, replacing any earlier .old, so the new tree can be created under the same
			// name.
			if (File.Exists(filename) && ! File.Exists(sNewFile)) {
				if (File.Exists(sOldFile)) {
					File.Delete(sOldFile);
				}
				File.Move(filename, sOldFile);
				bConvert = true;
			}
			if(File.Exists(filename)) {
				_oTree = LANNEVEL.Common.Serialization.BplusTreeBytes.ReOpen(filename, sNewFile);
			} else {
				// Key length 8 matches the eight hex digits GetKey produces.
				_oTree =
					LANNEVEL.Common.Serialization.BplusTreeBytes.Initialize(filename, sNewFile, 8/*key length*/,
					System.Globalization.CultureInfo.InvariantCulture.LCID, 32, (uint)512);
			}
			// Converted servers go through Update, keeping the IDs the old store assigned, so
			// GetNextID later skips them.
			if (bConvert) {
				OldVirtualServerDatabase oldDB = new OldVirtualServerDatabase(new FileInfo(sOldFile));
				oldDB.Open();
				foreach (LANNEVEL.BrariZo.Common.VirtualServer server in oldDB) {
					Update(server);
				}
				oldDB.Close();
			}
		}

		private System.Threading.ReaderWriterLock _oLock;
		private LANNEVEL.Common.Serialization.BplusTreeBytes _oTree;

		/// <summary>
		/// Scans upward from 1 for the first unused key, so gaps left by deletes are reused: with
		/// IDs 1, 2 and 4 present it returns 3. Cost grows with the number of stored servers.
		/// </summary>
		private int GetNextID()
		{
			int newID = 1;
			while(_oTree.ContainsKey(GetKey(newID)))
			{
				newID++;
			}
			return newID;
		}

		private string GetKey(int id)
		{
			// Lower-case hex padded to eight digits, e.g. 26 becomes "0000001a"; the fixed width
			// makes key order follow numeric order for non-negative IDs.
			return id.ToString("x").PadLeft(8, '0');
		}
		private string GetKey(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			return GetKey(server.ID);
		}


		private int GetID(string key)
		{
			return int.Parse(key, System.Globalization.NumberStyles.AllowHexSpecifier);
		}

		#region IVirtualServerList Members

		public void Add(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			using (LANNEVEL.Common.Threading.WriterLock l = new LANNEVEL.Common.Threading.WriterLock(_oLock)) {
				// The ID is picked and written under one writer lock, so two concurrent Adds
				// cannot claim the same free slot.
				server.ID = GetNextID();
				this.Update(server);
			}
		}

		public void Delete(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			using (LANNEVEL.Common.Threading.WriterLock l = new LANNEVEL.Common.Threading.WriterLock(_oLock)) {
				string key = GetKey(server);
				_oTree.RemoveKey(key);
				_oTree.Commit();
			}
		}

		public void Update(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			using (LANNEVEL.Common.Threading.WriterLock l = new LANNEVEL.Common.Threading.WriterLock(_oLock)) {
				using (MemoryStream ms = new MemoryStream())
				{
					// Field order here must match the reads in GetEnumerator: name, time zone,
					// allowed newsgroups, virtual path.
					LANNEVEL.Common.Storage.Paged.WriteString(ms, server.Name);
					LANNEVEL.Common.Storage.Paged.WriteString(ms, server.TimeZoneName);
					LANNEVEL.Common.Storage.Paged.WriteString(ms, server.AllowedNewsgroups);
					LANNEVEL.Common.Storage.Paged.WriteString(ms, server.VirtualPath);
					string key = GetKey(server);
					_oTree[key] = ms.ToArray();
					_oTree.Commit();
				}
			}
		}

		#endregion

		#region IEnumerable<VirtualServer> Members

		public IEnumerator<LANNEVEL.BrariZo.Common.VirtualServer> GetEnumerator()
		{
			// Because this is an iterator, the lock is taken on the first MoveNext and held until
			// enumeration finishes or the enumerator is disposed, so writers wait while a caller
			// is looping.
			using (LANNEVEL.Common.Threading.WriterLock l = new LANNEVEL.Common.Threading.WriterLock(_oLock))
			{
				string nextKey = _oTree.FirstKey();
				while (nextKey != null)
				{
					byte[] data = _oTree[nextKey];
					// A key whose value comes back null is skipped rather than yielded.
					if (data != null)
					{
						using (MemoryStream ms = new MemoryStream(data))
						{
							ms.Position = 0;
							string name = LANNEVEL.Common.Storage.Paged.ReadString(ms);
							string timeZoneName = LANNEVEL.Common.Storage.Paged.ReadString(ms);
							string nntpGroups = LANNEVEL.Common.Storage.Paged.ReadString(ms);
							string url =  LANNEVEL.Common.Storage.Paged.ReadString(ms);
							LANNEVEL.BrariZo.Common.VirtualServer server = new LANNEVEL.BrariZo.Common.VirtualServer(GetID(nextKey), name, url, nntpGroups, timeZoneName);
							yield return server;

						}
					}
					nextKey = _oTree.NextKey(nextKey);
				}
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if(_oTree != null)
			{
				_oTree.Shutdown();
				_oTree = null;
			}
		}

		#endregion

	}

	/// <summary>
	/// Legacy store keyed by server name, with time zone, allowed newsgroups and virtual path
	/// packed into the value. The position returned by AddValue becomes the server's ID, and
	/// enumeration passes the page from NextKey as the ID.
	/// </summary>
	class OldVirtualServerDatabase : LANNEVEL.Common.Storage.BTree, LANNEVEL.BrariZo.Common.IVirtualServerList
	{
		public OldVirtualServerDatabase()
			: base()
		{
		}

		public OldVirtualServerDatabase(FileInfo file)
			: base(file)
		{
		}

		public override bool Open()
		{
			bool caps = base.Open();

			if(caps == true)
			{
				//Mimmick legacy indexer that never overflows key-bounds
				//and therefor will not trigger error if keys are longer than 16 chars
				base.PagedFileHeader.MaxKeySize = 0xFF;
			}
			return caps;
		}

		public override bool Create()
		{
			base.PagedFileHeader.MaxKeySize = 0xFF; //Mimmick legacy indexer that never overflows key-bounds and therefor will not trigger error if keys are longer than 16 chars
			base.PagedFileHeader.PageSize = 512;//We don't need big pages for virtualservers - we should make it even smaller when 256 bytes is valid
			return base.Create();
		}

		#region IVirtualServerList Members

		public void Add(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			server.ID = (int) base.AddValue(this.GetKey(server), this.GetValue(server));
			base.Flush();
		}

		public void Delete(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			base.DeleteValue(this.GetKey(server));
			base.Flush();
		}

		public void Update(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			// A server whose name is not found (-1) is left unchanged without error.
			long lIndex=base.FindValue(GetKey(server), false);
			if(lIndex!=-1)
			{
				base.WriteValue(lIndex, this.GetValue(server));
				base.Flush();
			}
		}
		#endregion

		#region IEnumerable<VirtualServer> Members

		public System.Collections.Generic.IEnumerator<LANNEVEL.BrariZo.Common.VirtualServer> GetEnumerator()
		{
			// Starting from an empty key makes NextKey return the first entry; the loop ends when
			// it returns null.
			LANNEVEL.Common.Storage.Value nextKey=new LANNEVEL.Common.Storage.Value("");
			while(true)
			{
				long lPage;
				nextKey=base.NextKey(nextKey, out lPage);
				if(nextKey==null) break;

				LANNEVEL.Common.Storage.Value val=base.ReadValue(lPage);
				yield return this.ReadServer((int)lPage, nextKey, val);
			}			
		}


		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		private LANNEVEL.Common.Storage.Key GetKey(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			return new LANNEVEL.Common.Storage.Key(server.Name);
		}

		private LANNEVEL.Common.Storage.Value GetValue(LANNEVEL.BrariZo.Common.VirtualServer server)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				LANNEVEL.Common.Storage.Paged.WriteString(ms, server.TimeZoneName);
				// Allowed newsgroups and virtual path are taken from the core service's virtual
				// server cache, not from the server object.
				LANNEVEL.Common.Storage.Paged.WriteString(ms, LANNEVEL.BrariZo.Common.CoreService.Current.VirtualServerCache.GetAllowedNewsgroups(server));
				LANNEVEL.Common.Storage.Paged.WriteString(ms, LANNEVEL.BrariZo.Common.CoreService.Current.VirtualServerCache.GetVirtualPath(server));
				return new LANNEVEL.Common.Storage.Value(ms.ToArray());
			}			
		}

		private LANNEVEL.BrariZo.Common.VirtualServer ReadServer(int id, LANNEVEL.Common.Storage.Value key, LANNEVEL.Common.Storage.Value value)
		{
			string name;
			string virtualPath;
			string allowedGroups;
			string timezone;

			// The name lives in the key, so its raw bytes are decoded as UTF-8 instead of read
			// with ReadString.
			using(MemoryStream ms1 = new MemoryStream())
			{
				key.StreamTo(ms1);
				name = Encoding.UTF8.GetString(ms1.ToArray());
			}

			using(MemoryStream ms=new MemoryStream())
			{
				value.StreamTo(ms);
				// Rewind before reading the three strings, which come in the order GetValue writes
				// them.
				ms.Seek(0, SeekOrigin.Begin);
				timezone = LANNEVEL.Common.Storage.Paged.ReadString(ms);;
				allowedGroups = LANNEVEL.Common.Storage.Paged.ReadString(ms);
				virtualPath = LANNEVEL.Common.Storage.Paged.ReadString(ms);
			}
			return new LANNEVEL.BrariZo.Common.VirtualServer(id, name, virtualPath, allowedGroups, timezone);
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
}
}
