/*
 * Holds an ordered list of storage locations, where the first location whose wildmat matches a
 * group decides that group's folder and groups matching none go under the root folder. Inserting
 * or removing a location recomputes the folders of the cached groups it matches and moves their
 * files to match. The indexer setter, Add and Clear all go through Insert and RemoveAt, so every
 * change moves files the same way.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace LANNEVEL.BrariZo.Storage
{
	using Common;

	public class TradIndexLocations : MarshalByRefObject, IList<TradIndexLocation>
	{
		private IList<TradIndexLocation> _oLocations;
		private string _strRootDirectory;

		public TradIndexLocations() 
		{
			_oLocations = new List<TradIndexLocation>();
		}

		public string RootDirectory
		{
			get { return _strRootDirectory; }
			set 
			{ 
				_strRootDirectory = value; 
				if (!Directory.Exists(value))
				{
					Directory.CreateDirectory(value);
				}
			}
		}

		public string GetNewsgroupPath(string newsgroup)
		{
			return GetNewsgroupPath(newsgroup, null);
		}

		/// <summary>
		/// Resolves the folder as if the location passed as ignore were absent. Insert uses this to
		/// find where a group's files were before that location existed.
		/// </summary>
		public string GetNewsgroupPath(string newsgroup, TradIndexLocation ignore)
		{
			foreach (TradIndexLocation oLoc in this)
			{
				if (oLoc != ignore && oLoc.CompiledWildmat.Match(newsgroup))
				{
					return oLoc.GetNewsgroupPath(newsgroup);
				}
			}

			string strPath = Path.Combine(_strRootDirectory, TradIndex.EscapeFileName(newsgroup).Replace('.', Path.DirectorySeparatorChar));

			if (!Directory.Exists(strPath))
			{
				// A file standing where the folder must go is deleted and logged. For example, the
				// folder for group "a.b.123" is a/b/123, which is the path of article file "123"
				// in group "a.b", as the message reports.
				if (File.Exists(strPath))
				{
					File.Delete(strPath);
					CoreService.Current.LogError(
						string.Format("Message index {0} in newsgroup {1} was deleted to make way for newsgroup {2}", 
						Path.GetFileName(strPath), 
						newsgroup.Substring(0, newsgroup.LastIndexOf('.')), 
						newsgroup),
						System.Diagnostics.EventLogEntryType.Warning,
						FailureTypes.FolderMoved, FailureCategories.ServerAdmin);
				}
				Directory.CreateDirectory(strPath);
			}

			return strPath;
		}

		/// <summary>
		/// The new location has no previous root, so setting its path moves nothing. Adding it
		/// appends it last through Insert.
		/// </summary>
		public void Add(string wildmat, string path)
		{
			TradIndexLocation oLoc = new TradIndexLocation();
			oLoc.Wildmat = wildmat;
			oLoc.RootDirectory = path;
			Add(oLoc);
		}

		#region IList<TradIndexLocation> Members

		public int IndexOf(TradIndexLocation item)
		{
			return _oLocations.IndexOf(item);
		}

		/// <summary>
		/// An index at or past Count appends the item. For each cached group the new item matches,
		/// the files move from the folder the group used before the insert to the one it resolves
		/// to now. Nothing moves when there is no newsgroup cache.
		/// </summary>
		public void Insert(int index, TradIndexLocation item)
		{
			if(index < Count)
			{
				_oLocations.Insert(index, item);
			}
			else
			{
				_oLocations.Add(item);
			}

			// Fix any newsgroups
			if (CoreService.Current.NewsgroupCache != null)
			{
				foreach (Newsgroup oGroup in CoreService.Current.NewsgroupCache)
				{
					if (item.CompiledWildmat.Match(oGroup.Name))
					{
						string strPathNew = GetNewsgroupPath(oGroup.Name, item);
						string strPathOld = GetNewsgroupPath(oGroup.Name);
						if (strPathNew != strPathOld)
						{
							foreach (string strFile in Directory.GetFiles(strPathNew))
							{
								File.Move(strFile, Path.Combine(strPathOld, Path.GetFileName(strFile)));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The location is removed first, so GetNewsgroupPath below resolves without it. A group
		/// needs its files moved only if no remaining location before the old index matches it. For
		/// example, removing Y from [X, Y, Z] checks only X, because Z never took priority over Y.
		/// </summary>
		public void RemoveAt(int index)
		{
			TradIndexLocation oLoc = this[index];
			_oLocations.RemoveAt(index);

			// Fix any newsgroups
			//   delete from the destination if necessary
			//   move to the parent source
			foreach (Newsgroup oGroup in CoreService.Current.NewsgroupCache)
			{
				if (oLoc.CompiledWildmat.Match(oGroup.Name))
				{
					bool bMove = true;
					for (int i = 0; i < Count; i++)
					{
						if (this[i].CompiledWildmat.Match(oGroup.Name) && i < index)
						{
							bMove = false;
							break;
						}
					}
					if (bMove)
					{
						string strPathOld = oLoc.GetNewsgroupPath(oGroup.Name);
						string strPathNew = GetNewsgroupPath(oGroup.Name);
						if (strPathNew != strPathOld)
						{
							foreach (string strFile in Directory.GetFiles(strPathOld))
							{
								File.Move(strFile, Path.Combine(strPathNew, Path.GetFileName(strFile)));
							}
						}
					}
				}
			}
		}

		public TradIndexLocation this[int index]
		{
			get
			{
				return _oLocations[index];
			}
			// Inserts the new item at index, which pushes the old one to index + 1, then removes
			// that old one. Files move once for the insert and again for the removal.
			set
			{
				Insert(index, value);
				RemoveAt(index+1);
			}
		}

		#endregion

		#region ICollection<TradIndexLocation> Members

		public void Add(TradIndexLocation item)
		{
			Insert(Count, item);
		}

		/// <summary>
		/// Removes locations one at a time from the front, so each removal runs its own file moves.
		/// </summary>
		public void Clear()
		{
			while(Count > 0)
			{
				RemoveAt(0);
			}
		}

		public bool Contains(TradIndexLocation item)
		{
			return _oLocations.Contains(item);
		}

		public void CopyTo(TradIndexLocation[] array, int arrayIndex)
		{
			_oLocations.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _oLocations.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(TradIndexLocation item)
		{
			int nIndex = IndexOf(item);
			if (nIndex == -1)
			{
				return false;
			}

			RemoveAt(nIndex);
			return true;
		}

		#endregion

		#region IEnumerable<TradIndexLocation> Members

		public IEnumerator<TradIndexLocation> GetEnumerator()
		{
			return _oLocations.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _oLocations.GetEnumerator();
		}

		#endregion
	}
}
