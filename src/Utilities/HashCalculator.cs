using System;
using System.IO;

namespace SyncLib.Utilities
{
    public static class HashCalculator
    {
        /// <summary>
        /// The MD5 of a file's content, as lower-case hex
        /// </summary>
        public static string CalculateHashForFile(string pFullPath)
        {
            using (var stream = new FileStream(pFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(stream)).ToLowerInvariant();
            }
        }
    }
}
