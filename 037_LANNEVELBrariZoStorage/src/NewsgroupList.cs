/*
 * Keeps a server's newsgroup list as a text file with one group name per line. Add appends a line.
 * Delete and Rename stream the file into a ".new" sibling and then move it over the original.
 * Enumeration reads the names back and resolves each through the core newsgroup cache. Add, Delete
 * and Rename lock on the instance, so their rewrites cannot interleave, but enumeration takes no
 * lock.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;
using LANNEVEL.BrariZo.Common;
using System;

namespace LANNEVEL.BrariZo.Storage
{
	internal class NewsgroupList : MarshalByRefObject, INewsgroupList, IEnumerable<Newsgroup>, IEnumerable, IDisposable
	{
		string	_strFilename;

		public NewsgroupList(string filename)
		{
			_strFilename		= filename;
		}

		/// <summary>
		/// The StreamWriter opens in append mode, so the file is created on first use and earlier
		/// lines are kept.
		/// </summary>
		public void Add(Newsgroup newsgroup)
		{
			lock (this)
			{
				using(StreamWriter sw = new StreamWriter(_strFilename, true))
				{
					sw.WriteLine(newsgroup.Name);
				}
			}
		}

		/// <summary>
		/// Drops every line equal to the name, so duplicate entries all go. When the file is
		/// missing, an empty ".new" is written and moved into place, and File.Delete does not throw
		/// for a missing path.
		/// </summary>
		public void Delete(Newsgroup newsgroup)
		{
			lock (this)
			{
				using(StreamWriter sw = new StreamWriter(_strFilename + ".new"))
				{
					if (File.Exists(_strFilename))
					{
						using (StreamReader sr = new StreamReader(_strFilename))
						{
							while(true)
							{
								string	strLine	= sr.ReadLine();
								if (strLine == null)
									break;
								if (strLine == newsgroup.Name)
									continue;
								sw.WriteLine(strLine);
							}
						}
					}
				}
				// The original must be deleted first, because File.Move fails when the target
				// already exists.
				File.Delete(_strFilename);
				File.Move(_strFilename + ".new", _strFilename);
			}
		}

		public void Update(Newsgroup newsgroup)
		{
			
		}

		/// <summary>
		/// Replaces every exact match of oldName with newName and keeps all other lines in order.
		/// </summary>
		internal void Rename(string oldName, string newName)
		{
			lock (this)
			{
				bool	gotOne		= false;

				using(StreamWriter sw = new StreamWriter(_strFilename + ".new"))
				{
					if (File.Exists(_strFilename))
					{
						using (StreamReader sr = new StreamReader(_strFilename))
						{
							while(true)
							{
								string	strLine	= sr.ReadLine();
								if (strLine == null)
									break;
								if (strLine == oldName)
								{
									sw.WriteLine(newName);
									gotOne	= true;
								}
								else
									sw.WriteLine(strLine);
							}
						}
					}
				}
				// The swap happens only when some line matched. With no match the original stays
				// as it was and the ".new" copy is left beside it.
				if (gotOne)
				{
					File.Delete(_strFilename);
					File.Move(_strFilename + ".new", _strFilename);
				}
			}
		}

		#region IEnumerable<Newsgroup> Members

		public IEnumerator<Newsgroup> GetEnumerator()
		{
			if (File.Exists(_strFilename))
			{
				using(StreamReader sr = new StreamReader(_strFilename))
				{
					while(true)
					{
						string	strLine	= sr.ReadLine();
						if (strLine == null)
							break;
						// Names the cache does not resolve are skipped silently, so the list can
						// yield fewer groups than the file has lines.
						Newsgroup	newsgroup	= CoreService.Current.NewsgroupCache[strLine];
						if (newsgroup == null)
							continue;
						yield return newsgroup;
					}
				}
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
