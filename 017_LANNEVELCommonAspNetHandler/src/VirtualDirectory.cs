namespace LANNEVEL.Common.AspNetHandler
{
    /// <summary>
    /// A virtual folder of the web application and the disk folder it maps to.
    /// </summary>
    internal class VirtualDirectory
    {
        public string VirtualPath;
        public string PhysicalPath;
    }
}
