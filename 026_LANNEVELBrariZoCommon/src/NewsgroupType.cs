namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Specifies the type of <code>Newsgroup</code>
    /// </summary>
    public enum NewsgroupType {
        /// <summary>
        /// Values are implicit and start at zero, so inserting a member renumbers the ones after
        /// it.
        /// </summary>
        Forum,
        Blog,
        MediaLibrary,
        Binaries,
        /// <summary>
        /// Other kinds of group that the web, gallery, moderation and set-up code name
        /// </summary>
        GalleryIndex,
        Unknown,
        DOCM,
        DOCP,
        DOCR,
        DOCU,
        Group,
        Moderated,
        Usenet
    }
}
