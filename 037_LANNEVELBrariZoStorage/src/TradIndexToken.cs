/*
 * Carries an article through storage together with a copy of the indexes already known for it.
 * Existing records whether any indexes were given at construction.
 */
using System;
using System.Collections.Generic;

using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Storage
{
	internal class TradIndexToken : MarshalByRefObject, IStorageToken
	{
		private NewsArticle _oArticle;
		
		private LANNEVEL.Common.Collections.RemoteCollection<ArticleIndex> _oIndexes;
		private bool _bExisting;
		
		public TradIndexToken(NewsArticle article, ArticleIndex[] indexes)
		{
			_oArticle = article;
			_oIndexes = new LANNEVEL.Common.Collections.RemoteCollection<ArticleIndex>();
			
			if(indexes != null)
			{
				_oIndexes.AddRange(indexes);
			}
			// Existing is true only when a non-null, non-empty array is passed. It is fixed here
			// and does not track later changes to Indexes.
			_bExisting = indexes != null && indexes.Length > 0;
		}
		
		#region IStorageToken Members

		public NewsArticle Article
		{
			get
			{
				return _oArticle;
			}
		}

		public string MessageID
		{
			get
			{
				return _oArticle.MessageID;
			}
		}

		public IList<ArticleIndex> Indexes
		{
			get
			{
				return _oIndexes;
			}
		}
		
		public bool Existing
		{
			get
			{
				return _bExisting;
			}
		}
		#endregion
		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
