using System;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Selector of <code>ArticleIndex</code> for <code>Headers.MessageID</code>
    /// </summary>
    public interface IArticleIndexLookup : IDisposable {

        /// <summary>
        /// Find <code>ArticleIndex</code> that contains the <code>messageid</code> supplied in <code>Headers.MessageID</code>
        /// </summary>
        /// <returns>All articles that contain <code>messageid</code> in <code>Headers.MessageID</code></returns>
        ArticleIndex[] FindArticle(string messageid);

        /// <summary>
        /// Associates an array of <code>ArticleIndex</code> that contain <code>messageid</code>
        /// </summary>
        void StoreArticle(string messageid, ArticleIndex[] indexes);

        /// <summary>
        /// Deletes all <code>ArticleIndex</code> that are associated with <code>messageid</code>
        /// </summary>
        void DeleteArticle(string messageid);
    }
}
