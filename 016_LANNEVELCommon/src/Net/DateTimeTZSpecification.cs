namespace LANNEVEL.Common.Net
{
    /// <summary>
    /// How a DateTime given without a time zone is placed in one.
    /// </summary>
    public enum DateTimeTZSpecification
    {
        /// <summary>
        /// The value is in this machine's time zone (a UTC value is converted to it first).
        /// </summary>
        Default
    }
}
