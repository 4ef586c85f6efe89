namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Stores a cached object that is kept open while
    /// the <code>Newsgroup</code> is being actively browsed.
    /// </summary>
    /// <remarks>
    /// When you implement this interface, your job is create
    /// an object that can be used to store generic data. Two good
    /// examples would be a database connection created specifically for
    /// a group or an instance of a <code>StreamWriter</code>
    /// </remarks>
    public interface INewsgroupCachedItemFactory {

        /// <summary>
        /// Called before article retrieval or posting.
        /// Implement this interface and return anything. At the same time
        /// you will be provided an instance of the newsgroup that is being
        /// accessed so you can create the proper cached object.
        /// </summary>
        object GetValue(Newsgroup newsgroup);

        /// <summary>
        /// Article was saved to disk, do something with
        /// the return type to notify that this cached object changed.
        /// </summary>
        object ArticleSaved(object value, Newsgroup newsgroup, NewsArticle article, int index);

        /// <summary>
        /// Article was updated, do something with 
        /// the return type to notify that this cached object changed.
        /// You do not need to use this method.
        /// </summary>
        object ArticleUpdated(object value, Newsgroup newsgroup, NewsArticle article, int index);

        /// <summary>
        /// Article was deleted from the server, after Cancellation, Expiration etc
        /// You do not need to use this function.
        /// </summary>
        object ArticleDeleted(object value, Newsgroup newsgroup, NewsArticle article, int index);

        /// <summary>
        /// Create a cached object that will be attached to a newsgroup.
        /// When nothing should be done simply return <code>null</code>
        /// </summary>
        object Initialize(Newsgroup newsgroup);

        /// <summary>
        /// Cached object must be closed. When the newsgroup is finished being
        /// browsed this function will be triggered to close the cached object, freeing
        /// it up for another client to browse the same newsgroup. When there is nothing to
        /// free up, you don't need anything in this method.
        /// </summary>
        void Close(object value, Newsgroup newsgroup);

        /// <summary>
        /// Cached object is to be deleted, this happens when a newsgroup
        /// is removed from the list of newsgroups available You should delete
        /// any remaining object here.
        /// </summary>
        void Delete(object value, Newsgroup newsgroup);

        /// <summary>
        /// Controls what happens when a newsgroup is renamed.
        /// For example you may want to delete the value and log the user out
        /// So they have to log back in again to refresh the cache. Or you may
        /// want to return a new object instance.
        /// </summary>
        object NewsgroupRenamed(object value, Newsgroup newsgroup, string from, string to);
    }
}
