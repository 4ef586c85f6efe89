using System;
using LANNEVEL.Common.Collections;

namespace LANNEVEL.Common.Scripting
{
    /// <summary>
    /// An assembly that a plug-in source is compiled against: its name and its file.
    /// </summary>
    [Serializable]
    public class ScriptReference
    {
        private string _strName;
        private string _strFileName;

        public string Name
        {
            get { return _strName; }
            set { _strName = value; }
        }

        public string FileName
        {
            get { return _strFileName; }
            set { _strFileName = value; }
        }
    }

    public class ScriptReferences : RemoteCollection<ScriptReference>
    {
    }
}
