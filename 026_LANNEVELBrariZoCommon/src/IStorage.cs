using System;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Handles access to the database, virtual server list, master
    /// newsgroups list, virtual servers and the object responsible for
    /// store and retrieving articles that are based on Message-ID.
    /// </summary>
    public interface IStorage : IDisposable {

        /// <summary>
        /// Get and Set the module's settings, these are saved as
        /// node properties in the XML document and loaded/saved on start/exit
        /// </summary>
        ModuleSettings Settings {
            // Settings are loaded on start and saved on exit, so changes made while running
            // persist only through that save.
            get;
            set;
        }

        /// <summary>
        /// Get the virtual server list object that represents the XML node under /Config/VirtualServers
        /// Use this to modify the list of virtual servers
        /// </summary>
        IVirtualServerList VirtualServerList {
            // Read-only: callers change the server list through the returned object, never by
            // replacing it.
            get;
        }

        /// <summary>
        /// Get access to the virtual server master newsgroups list. Changes made here
        /// only effect the master list, these will not automatically cascade to the virtual server
        /// lists.
        /// 
        /// This saves the configuration when done.
        /// </summary>
        INewsgroupList MasterNewsgroupList {
            get;
        }

        /// <summary>
        /// Get access to the virtual server newsgroups list. Changes made here
        /// only effect the server list, these will not automatically cascade to the master
        /// list
        /// </summary>
        INewsgroupList GetVirtualServerNewsgroupList(VirtualServer server);

        /// <summary>
        /// Gets access to the message-id lookup with which articles can be 
        /// stored and retreived from disk.
        /// </summary>
        IArticleIndexLookup ArticleLookup {
            // Message-id lookups and the Delete and Load methods below depend on this single
            // lookup object.
            get;
        }

        /// <summary>
        /// Open the storage for a specific newsgroup
        /// </summary>
        INewsgroupStorage Open(Newsgroup newsgroup);

        /// <summary>
        /// Remove an article from disk
        /// </summary>
        void Delete(string messageid);

        /// <summary>
        /// Load an article with a message id
        /// </summary>
        NewsArticle Load(string messageid);

        /// <summary>
        /// Save newsarticle to disk
        /// </summary>
        IStorageToken Save(NewsArticle article, bool unique);

        /// <summary>
        /// Close the database streams, this is best
        /// done in a C# using statement.
        /// </summary>
        void Saved(IStorageToken token);
    }
}
