/*
 * Holds a newsgroup plus an inclusive span of article numbers, built from a range string or from
 * explicit numbers, and enumerates the articles in that span through the newsgroup's article
 * collection.
 */
using System;
using System.Collections;

namespace LANNEVEL.BrariZo.Common
{
	public class ArticleRange : IEnumerable
	{
		private Newsgroup _oNewsgroup;
		private int _iStartIndex;
		private int _iEndIndex;

		/// <summary>
		/// Accepts "n", "n-" or "n-m"; "12-" runs from 12 to the group's last message number, while
		/// "-5" or an empty string raises FormatException.
		/// </summary>
		public ArticleRange(Newsgroup newsgroup, string range)
		{
			if(range.Length == 0)
			{
				throw new FormatException();
			}
			if(range.IndexOf("-") == -1)
			{
				_iStartIndex = int.Parse(range);
				_iEndIndex = _iStartIndex;
			}
			else if(range.EndsWith("-"))
			{
				range = range.Substring(0, range.Length - 1);
				_iStartIndex = int.Parse(range);
				_iEndIndex = newsgroup.LastMessageID;
			}
			else if(range.IndexOf("-") > 0)
			{
				_iStartIndex = int.Parse(range.Substring(0, range.IndexOf("-")));
				_iEndIndex = int.Parse(range.Substring(range.IndexOf("-") + 1));
			}
			else
			{
				throw new FormatException();
			}
			if(newsgroup == null)
			{
				throw new ArgumentNullException("newsgroup");
			}
			_oNewsgroup = newsgroup;
		}

		/// <summary>
		/// A single article is a range whose start and end are equal.
		/// </summary>
		public ArticleRange(Newsgroup newsgroup, int article) : this(newsgroup, article, article)
		{}

		public ArticleRange(Newsgroup newsgroup, int startIndex, int endIndex)
		{
			if(newsgroup == null)
			{
				throw new ArgumentNullException("newsgroup");
			}
			_oNewsgroup = newsgroup;
			_iStartIndex = startIndex;
			_iEndIndex = endIndex;
		}

		public int StartIndex
		{
			get
			{
				return _iStartIndex;
			}
		}

		public int EndIndex
		{
			get
			{
				return _iEndIndex;
			}
		}

		public Newsgroup Newsgroup
		{
			get
			{
				return _oNewsgroup;
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			// Articles missing inside the span are skipped by the enumerator rather than returned.
			return new NewsArticleEnumerator(_oNewsgroup.Articles, StartIndex, EndIndex);
		}

		#endregion
	}
}
