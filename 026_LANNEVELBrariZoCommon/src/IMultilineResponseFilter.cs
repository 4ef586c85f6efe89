namespace LANNEVEL.BrariZo.Common {
    /// <summary>
    /// Specifies how instances of my class will handle the filtering
    /// involved in a multiline response.
    /// </summary>
    /// <remarks>
    /// Use this interface to implement your own filtering system for multiline
    /// responses. The interface requires that you implement a single method
    /// called <code>FilterLine</code>.  
    /// </remarks>
    public interface IMultilineResponseFilter {

        /// <summary>
        /// Filter multiline responses by user preference. Each line of text in a multiline
        /// response is sent through <code>FilterLine</code>. Multiline responses include information
        /// such as headers, article retrieval, browsing, listings etc. When nothing should be
        /// filtered return the line unmodified.
        /// </summary>
        byte[] FilterLine(byte[] line);
    }
}
