/*
 * Gives indexed access to a newsgroup's articles by article number, loading each one on request.
 * Enumeration covers every number from the group's first to its last message ID.
 */
using System;
using System.Collections;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	public class NewsArticleCache : MarshalByRefObject, IEnumerable
	{
		private Newsgroup _oNewsgroup;
		private MostRecentlyUsed _oArticles;

		internal NewsArticleCache(Newsgroup newsgroup) : base()
		{
			_oNewsgroup = newsgroup;
		}

		public NewsArticle this[int index]
		{
			get
			{
				// Post-only groups expose no articles, so every lookup returns null.
				if(_oNewsgroup.PostOnly)
				{
					return null;
				}
				NewsArticle article = NewsArticle.Load(_oNewsgroup, index);
				return article;
			}
		}

		internal void ArticleSaved(NewsArticle article, int index)
		{
		}

		internal void ArticleDeleted(NewsArticle article, int index)
		{
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new NewsArticleEnumerator(this, _oNewsgroup.FirstMessageID, _oNewsgroup.LastMessageID);
		}

		internal void Flush()
		{
		}

		#endregion

	}
}
