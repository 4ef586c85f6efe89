/*
 * Walks article numbers from start to end inclusive, fetches each one from the cache and skips
 * numbers for which the cache returns null.
 */
using System;
using System.Collections;

namespace LANNEVEL.BrariZo.Common
{
	internal class NewsArticleEnumerator : IEnumerator
	{
		private NewsArticleCache _oArticles;
		private int _iStartIndex;
		private int _iEndIndex;
		private int _iCurrentIndex;
		private NewsArticle _oCurrentArticle;

		public NewsArticleEnumerator(NewsArticleCache articles, int startIndex, int endIndex)
		{
			_oArticles = articles;
			_iStartIndex = startIndex;
			_iEndIndex = endIndex;
			// One below the start marks the position before the first MoveNext, and Current checks
			// for it so that it can throw.
			_iCurrentIndex = startIndex - 1;
		}

		public void Reset()
		{
			_iCurrentIndex = _iStartIndex - 1;
			_oCurrentArticle = null;
		}

		public object Current
		{
			get
			{
				if(_iCurrentIndex == _iStartIndex - 1)
				{
					throw new InvalidOperationException();
				}
				return _oCurrentArticle;
			}
		}

		public bool MoveNext()
		{
			if(_iCurrentIndex == _iEndIndex)
			{
				return false;
			}
			else
			{
				// For start 10 and end 12 with article 11 missing, successive calls yield 10 and
				// then 12.
				do
				{
					++_iCurrentIndex;
					_oCurrentArticle = _oArticles[_iCurrentIndex];
				}
				while(_oCurrentArticle == null && _iCurrentIndex <= _iEndIndex);

				return _oCurrentArticle != null;
			}
		}
	}
}
