using System;
using System.Text;
using System.Collections.Generic;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Database.LAFS
{
	/// <summary>
	/// Specifies a collection of high-speed storage regions.
	/// </summary>
	public class RegionCollection : RemoteCollection<Region>
	{
		/// <summary>
		/// Creates an empty region collection.
		/// </summary>
		public RegionCollection()
			: base()
		{
		}

		/// <summary>
		/// Gets or sets a region in this collection by its index.
		/// </summary>
		/// <param name="index">The index of the region to get or set.</param>
		/// <returns>The region in this collection at the supplied index.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">The supplied index is negative or greater than the total
		/// number of regions in this collection.</exception>
		public new Region this[int index]
		{
			get
			{
				// The base indexer is cast back to Region, which gives callers a typed indexer.
				return (Region)base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// Creates a new instance of a high-speed storage region.
		/// </summary>
		/// <returns>The initialzed region object.</returns>
		public Region CreateNew()
		{
			return new Region();
		}

		/// <summary>
		/// Deletes a high-speed storage region.
		/// </summary>
		/// <param name="region">The region to be deleted.</param>
		/// <remarks>This method removes the region from the collection and deletes the
		/// physical file on disk associated with the region.</remarks>
		public void Delete(Region region)
		{
			// The region leaves the collection before its file is deleted. If the file deletion
			// throws, the region is already gone from the list.
			this.Remove(region);
			region.Delete();
		}

		/// <summary>
		/// Attempts to save the body of an article to a region in this collection.
		/// </summary>
		/// <param name="article">The article whose body is to be saved.</param>
		/// <returns>A string uniquely identifying an article body in the High Speed Storage
		/// Mechanism, or <see langword="null"/> if the body could not be saved.</returns>
		internal string SaveBody(BrariZo.Common.NewsArticle article)
		{
			byte[] key = System.Text.Encoding.UTF8.GetBytes(article.MessageID);

			// The limit is 10,485,760 bytes for the UTF-8 message ID plus the body. For example, a
			// 100-byte key with a 10,485,700-byte body totals 10,485,800 bytes, which is over the
			// limit, so null is returned.
			if (key.Length + article.BodyData.Length > 10 * 1024 * 1024)
			{
				return null;
			}

			Region biggestRegion = null;

			// Among the regions that match, the one with the largest Size wins. On equal sizes the
			// first one found is kept.
			foreach (Region r in this)
			{
				if (r.Matches(article))
				{
					if (biggestRegion == null || r.Size > biggestRegion.Size)
					{
						biggestRegion = r;
					}
				}
			}

			// No matching region gives the same null result as an oversized body.
			if (biggestRegion == null)
			{
				return null;
			}
			else
			{
				return biggestRegion.Write(key, article.BodyData);
			}
		}

		/// <summary>
		/// Attempts to load an article body from a region.
		/// </summary>
		/// <param name="article">The article whose body is to be loaded. This method
		/// loads the body into the body stream of the article.</param>
		/// <param name="key">The key that uniquely identifies the article body, as returned by
		/// <see cref="SaveBody"/>.</param>
		/// <returns><see langword="true"/> if the article body was loaded successfully,
		/// <see langword="false"/> if the article body could not be loaded.</returns>
		internal bool LoadBody(BrariZo.Common.NewsArticle article, string key)
		{
			// A key must have exactly three colon-separated parts. The first part names the
			// region, and the whole array goes to Region.Read.
			string[] parts = key.Split(':');
			if (parts.Length != 3)
			{
				BrariZo.Common.CoreService.Current.LogError(string.Format("Cannot load message body with invalid LAFS key {0}", key), 
					System.Diagnostics.EventLogEntryType.Error, BrariZo.Common.FailureTypes.MissingDatabaseData, 
					BrariZo.Common.FailureCategories.Database);
				return false;
			}

			string sRegionID = parts[0];
			// The Guid constructor throws FormatException for a malformed first part. That
			// exception is not caught here.
			Guid guidRegionID = new Guid(sRegionID);

			foreach (Region r in this)
			{
				if (r.ID.Equals(guidRegionID))
				{
					byte[] data = r.Read(parts);
					// A null from Read means failure, and the article body is left unchanged.
					if (data == null)
					{
						return false;
					}
					else
					{
						article.BodyData = data;
						return true;
					}
				}
			}

			BrariZo.Common.CoreService.Current.LogError(string.Format("Cannot load message body from unknown LAFS region {0}", sRegionID), 
				System.Diagnostics.EventLogEntryType.Error, BrariZo.Common.FailureTypes.MissingDatabaseData, 
				BrariZo.Common.FailureCategories.Database);
			return false;
		}

		/// <summary>
		/// Closes all regions in this collection.
		/// </summary>
		internal void Close()
		{
			foreach (Region r in this)
			{
				r.Close();
			}
		}

		/// <summary>
		/// Open all regions in this collection.
		/// </summary>
		internal void Open()
		{
			foreach (Region r in this)
			{
				r.Open();
			}
		}
	}
}
