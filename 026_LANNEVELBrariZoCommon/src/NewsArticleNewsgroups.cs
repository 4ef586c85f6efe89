using System;

using LANNEVEL.Common.Collections;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// Describes a single instance of an article within a newsgroup
	/// </summary>
	public class NewsArticleNewsgroupLink : MarshalByRefObject
	{
		private Newsgroup _oNewsgroup;
		private int _iID;

		internal NewsArticleNewsgroupLink(Newsgroup newsgroup, int id)
		{
			_oNewsgroup = newsgroup;
			_iID = id;
		}

		/// <summary>
		/// Returns the newsgroup that this article is a part of
		/// </summary>
		public Newsgroup Newsgroup
		{
			get
			{
				return _oNewsgroup;
			}
		}

		/// <summary>
		/// Returns the article ID of this article in the specified newsgroup
		/// </summary>
		public int ID
		{
			get
			{
				return _iID;
			}
		}
  	}

  /// <summary>
  /// Newsgroups that the specified article is in
  /// </summary>
  public class NewsArticleNewsgroups : RemoteCollection
  {
    private NewsArticle _oArticle;

    internal NewsArticleNewsgroups(NewsArticle article)
    {
      _oArticle = article;
			// Links are rebuilt from the message-ID index; entries whose newsgroup is not in the
			// cache are skipped.
			foreach (ArticleIndex index in CoreService.Current.Storage.ArticleLookup.FindArticle(article.MessageID))
			{
				Newsgroup newsgroup = CoreService.Current.NewsgroupCache[index.Newsgroup];
				if (newsgroup != null)
				{
					base.Add(new NewsArticleNewsgroupLink(newsgroup, index.Index));
				}
			}
    }

    /// <summary>
    /// Returns the specified link at the index
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public new NewsArticleNewsgroupLink this[int index]
    {
      get
      {
        return (NewsArticleNewsgroupLink)base[index];
      }

      set
      {
        base[index] = value;
      }
    }

    /// <summary>
    /// Adds this article to the specified newsgroup, and returns the link between 
    /// them. The calling code must ensure that NewsArticle.Newsgroups is updated
    /// when the newsgroup has been added.
    /// </summary>
    /// <param name="newsgroup"></param>
    /// <returns></returns>
    public NewsArticleNewsgroupLink AddNewsgroup(Newsgroup newsgroup)
    {
			// An article number is reserved at once. It is not returned if the caller abandons the
			// link.
			int index = newsgroup.ReserveArticleIndex();
      NewsArticleNewsgroupLink link = new NewsArticleNewsgroupLink(newsgroup, index);
      base.Add(link);
      return link;
    }

    /// <summary>
    /// Removes the article from the newsgroup specified. The calling code must update
    /// NewsArticle.Newsgroups after removing these links
    /// </summary>
    /// <param name="newsgroup"></param>
    /// <returns></returns>
    public void RemoveNewsgroup(Newsgroup newsgroup)
    {
      lock (base.SyncRoot)
      {
        // remove the newsgroup from the collection
        NewsArticleNewsgroupLink link = null;
        // Only the first link to the group is removed.
        foreach (NewsArticleNewsgroupLink checklink in this)
        {
          if (checklink.Newsgroup == newsgroup)
          {
            link = checklink;
            break;
          }
        }
        if (link == null)
        {
          return;
        }

        // remove the link from the list
        base.Remove(link);

        // remove the link in the index
        INewsgroupStorage storage = CoreService.Current.Storage.Open(newsgroup);
        try
        {
          storage.Remove(link.ID);
        }
        finally
        {
          // Open may return null, so Dispose is guarded.
          if (storage != null)
          {
            storage.Dispose();
          }
        }

				// update the newsgroup watermark etc
				newsgroup.ArticleDeleted(_oArticle, link.ID);
			}
		}


		/// <summary>
		/// Updates article.NewsArticleNewsgroups:xref and newsgroups header values. This
		/// should be called immediately after inserting the news headers to the Newsgroup.
		/// The article must already be a part of the relevant newsgroups, and have the relevant
		/// article ID set within the link for this method to succeed.
		/// </summary>
		public void UpdateArticle()
    {
      // Xref and Newsgroups would be empty without a link, so this is refused.
      if (base.Count == 0)
      {
        throw new InvalidOperationException("You must have at least one newsgroup linked to this article");
      }

      System.Text.StringBuilder groups = new System.Text.StringBuilder();
      System.Text.StringBuilder xref = new System.Text.StringBuilder();
      xref.Append(CommonSettings.Current.Path);

      bool isfirst = true;
      foreach (NewsArticleNewsgroupLink link in this)
      {
        if (isfirst)
        {
          isfirst = false;
        }
        else
        {
          groups.Append(",");
        }
        groups.Append(link.Newsgroup.Name);
        // Xref format is "path group:number ..." with one pair per link, for example "host
        // misc.test:12".
        xref.AppendFormat(" {0}:{1}", link.Newsgroup.Name, link.ID);
      }
      _oArticle.Newsgroups = groups.ToString();
      _oArticle.SetHeaderValue(Headers.Xref, xref.ToString());

      // update the row
      ConnectionData connection = ConnectionData.CreateInternalConnection(_oArticle.VirtualServer, true);
      // The save overwrites the stored article so the new headers persist.
      _oArticle.Save(connection, NewsArticleSaveOptions.Overwrite);

    }
	}
}
