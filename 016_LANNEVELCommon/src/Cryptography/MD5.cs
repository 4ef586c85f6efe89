using System;

namespace LANNEVEL.Common.Cryptography
{
    public static class MD5
    {
        /// <summary>
        /// The MD5 hash of the text in the given encoding, as 32 upper-case hex digits.
        /// </summary>
        public static string HexEncodedHash(string text, System.Text.Encoding encoding)
        {
            using (System.Security.Cryptography.MD5 oMD5 = System.Security.Cryptography.MD5.Create())
            {
                return BitConverter.ToString(oMD5.ComputeHash(encoding.GetBytes(text))).Replace("-", "");
            }
        }
    }
}
