/*
 * Stores one newsgroup in a folder: each article is a file named by its number, and a header index
 * lives in "overview.idx". When that index is missing, the constructor rebuilds it from the
 * numbered files already present. Save writes the article file and adds an overview entry. Update
 * rewrites only the file, and Remove deletes both. UsageCount is only stored here; callers read
 * and change it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using LANNEVEL.Common.IO;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Storage
{
	internal class TradIndexNewsgroup : MarshalByRefObject, INewsgroupStorage, IDisposable
	{
		/// <summary>
		/// Bytes written after each article by Save and Update.
		/// </summary>
		private static readonly byte[] ARTICLE_TERMINATOR = new byte[]{13,10,46,13,10};

		private string _strPath;
		private string _strNewsgroup;
		private IArticleIndexLookup _oArticleLookup;
		private int _iUsageCount;
		private OverviewDatabase _oOverview;

		public TradIndexNewsgroup(string path, string newsgroup, IArticleIndexLookup lookup)
		{
			_strPath = path;
			_strNewsgroup = newsgroup;
			_oArticleLookup = lookup;

			string strOverviewFile = Path.Combine(_strPath, "overview.idx");
			if (File.Exists(strOverviewFile))
			{
				_oOverview = new OverviewDatabase(strOverviewFile, newsgroup, lookup);
			}
			else
			{
				string strOverviewPath = Path.GetDirectoryName(strOverviewFile);
				if (!Directory.Exists(strOverviewPath))
				{
					Directory.CreateDirectory(strOverviewPath);
				}

				_oOverview = new OverviewDatabase(strOverviewFile, newsgroup, lookup);

				using (IOverviewStorage oOverviewStorage = OpenOverview())
				{
					// The sorted map saves the rebuilt entries in ascending article number. Names
					// that do not parse as an int, such as "overview.idx", are skipped, while a
					// file named "12" becomes entry 12.
					SortedDictionary<int, string> oArticles = new SortedDictionary<int,string>();
					int i;
					foreach (string strFile in Directory.GetFiles(_strPath))
					{
						if (int.TryParse(Path.GetFileName(strFile), out i))
						{
							oArticles.Add(i, strFile);
						}
					}

					foreach (KeyValuePair<int, string> oArticle in oArticles)
					{
						// The stream is closed in the finally block even when parsing throws, and
						// the exception then leaves the constructor.
						Stream oStream = File.OpenRead(oArticle.Value);
						try
						{
							using (BinaryLineReader oReader = new BinaryLineReader(oStream))
							{
								NewsArticle oArticle2 = new NewsArticle(oReader);
								Overview oOverview = new Overview(oArticle2);
								oOverview.Index = oArticle.Key;
								oOverviewStorage.Save(oOverview);
							}
						}
						finally
						{
							if (oStream != null)
							{
								oStream.Dispose();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The overview entry is deleted even when no article file exists.
		/// </summary>
		public void Remove(int index)
		{
			string strFile = Path.Combine(_strPath, index.ToString());
			if(File.Exists(strFile))
			{
				File.Delete(strFile);
			}

			using (IOverviewStorage oW = OpenOverview())
			{
				oW.Delete(index);
			}
		}

		/// <summary>
		/// Returns null when there is no file for the index. The article is parsed with no virtual
		/// server.
		/// </summary>
		public NewsArticle Load(int index)
		{
			string strFile = Path.Combine(_strPath, index.ToString());
			if(!File.Exists(strFile))
			{
				return null;
			}

			using(FileStream fsRead	= new FileStream(strFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using(BinaryLineReader oReader = new BinaryLineReader(fsRead))
				{
					NewsArticle oArticle = new NewsArticle((VirtualServer)null, oReader);
					return oArticle;
				}
			}
		}

		public IOverviewStorage OpenOverview()
		{
			return new OverviewDatabaseAccess(_oOverview);
		}

		/// <summary>
		/// Creates an empty placeholder file. For a token with Existing set, Create truncates any
		/// file already there. Otherwise CreateNew throws IOException if the file exists, so the
		/// same new index cannot be reserved twice.
		/// </summary>
		public void ReserveIndex(int index, IStorageToken token)
		{
			string strFile = Path.Combine(_strPath, index.ToString());
			FileMode oMode = (token.Existing) ? FileMode.Create : FileMode.CreateNew;
			using(new FileStream(strFile, oMode, FileAccess.Write, FileShare.None))
			{
			}
		}

		public void Save(NewsArticle article, int index, IStorageToken token)
		{
			string strFile = Path.Combine(_strPath,index.ToString());
			byte[] bArticle = article.ToString(true,true);

			// save article
			using(FileStream fs = new FileStream(strFile, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				fs.Write(bArticle, 0, bArticle.Length);
				fs.Write(ARTICLE_TERMINATOR, 0, ARTICLE_TERMINATOR.Length);
			}

			// save overview, unless this group already lists the article: a stored article keeps
			// the entries of the groups that hold it, and gets one in a group it is new to (moved
			// there)
			if (!token.Existing || !_oOverview.GetOverview(index, index).Any())
			{
				// Each field of the local is assigned before it is saved. The header values pass
				// through MakeSafeOverviewData first.
				Overview overview;
				overview.MessageID = Overview.MakeSafeOverviewData(article.GetSingleHeader(Headers.MessageID));
				overview.Subject = Overview.MakeSafeOverviewData(article.GetSingleHeader(Headers.Subject));
				overview.Author = Overview.MakeSafeOverviewData(article.GetSingleHeader(Headers.From));
				overview.Date = Overview.MakeSafeOverviewData(article.GetSingleHeader(Headers.Date));
				overview.Lines = article.BodyLines;
				overview.Bytes = article.BodyBytes;
				overview.Index = index;
				overview.References = Overview.MakeSafeOverviewData(article.GetSingleHeader(Headers.References));

				using(IOverviewStorage oW = OpenOverview())
				{
					oW.Save(overview);
				}
			}
		}

		/// <summary>
		/// FileMode.Truncate throws if the file does not exist. The overview is left unchanged, so
		/// header edits do not reach it.
		/// </summary>
		public void Update(NewsArticle article, int index, IStorageToken token)
		{
			string strFile = Path.Combine(_strPath,index.ToString());
			byte[] bArticle = article.ToString(true,true);

			// save article
			using(FileStream fs = new FileStream(strFile, FileMode.Truncate, FileAccess.Write, FileShare.None))
			{
				fs.Write(bArticle, 0, bArticle.Length);
				fs.Write(ARTICLE_TERMINATOR, 0, ARTICLE_TERMINATOR.Length);
			}
		}

		internal int UsageCount
		{
			get { return _iUsageCount; }
			set { _iUsageCount = value; }
		}

		public void Dispose()
		{
			if (_oOverview != null)
			{
				_oOverview.Dispose();
				_oOverview = null;
			}
		}
	}
}
