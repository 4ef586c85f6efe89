namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// Name and description of one plug-in type, as the admin sites list them (from their own
    /// application domain, so it travels by value).
    /// </summary>
    [System.Serializable]
    public class PluginDetails
    {
        private string _strName;
        private string _strDescription;

        public string Name
        {
            get { return _strName; }
            set { _strName = value; }
        }

        public string Description
        {
            get { return _strDescription; }
            set { _strDescription = value; }
        }
    }
}
