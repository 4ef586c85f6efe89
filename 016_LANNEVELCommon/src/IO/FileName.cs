using System;
using System.IO;

namespace LANNEVEL.Common.IO
{
    public static class FileName
    {
        // The characters Windows refuses in a file name, so that a name gives the same folder on
        // Windows and on Linux.
        private static readonly char[] WindowsInvalidChars = "\"<>|:*?\\/".ToCharArray();

        /// <summary>
        /// Replaces every character that cannot be part of a file name.
        /// </summary>
        public static string ReplaceInvalidChars(string name, char replacement)
        {
            char[] aName = name.ToCharArray();
            for (int i = 0; i < aName.Length; i++)
            {
                if (aName[i] < 32 || Array.IndexOf(WindowsInvalidChars, aName[i]) >= 0 || Array.IndexOf(Path.GetInvalidFileNameChars(), aName[i]) >= 0)
                {
                    aName[i] = replacement;
                }
            }
            return new string(aName);
        }
    }
}
