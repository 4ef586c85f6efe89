using System;

namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Flags combine with bitwise OR, so every new value must be a distinct power of two, such as
    /// 0x10 next.
    /// </summary>
    [Flags]
    public enum NewsArticleSaveOptions {
        /// <summary>
        /// None must stay zero so that a default or empty set of options means no special handling.
        /// </summary>
        None = 0x0,
        /// <summary>
        /// The article is imported
        /// </summary>
        Import = 0x1,
        /// <summary>
        /// Ignore serverside message-id verification
        /// </summary>
        Overwrite = 0x2,
        /// <summary>
        /// Ignore serverside <code>Newsgroups</code> verification
        /// </summary>
        AllowMissingNewsgroups = 0x4,
        /// <summary>
        /// Regardless of configuration settings, always save to database.
        /// </summary>
        ForceBodyInDatabase = 0x8,
        /// <summary>
        /// Options of the news feeds and the upgrade tool
        /// </summary>
        ChangeXref = 0x10,
        ExpandMimeHeaders = 0x20,
        IncompleteArticle = 0x40,
        ValidateHeaders = 0x80,
        ValidateLargestPostSize = 0x100,
        ValidateNewsgroups = 0x200
    };
}
