using System;
using System.Text;

namespace SyncLib.Utilities
{
    public static class MD5
    {
        /// <summary>
        /// The MD5 of a string's UTF-8 bytes, as lower-case hex: a name that stands for the string
        /// </summary>
        public static string Generate(string pValue)
        {
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(pValue))).ToLowerInvariant();
        }
    }
}
