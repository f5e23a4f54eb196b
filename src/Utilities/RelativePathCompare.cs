using System;

namespace SyncLib.Utilities
{
    public static class RelativePathCompare
    {
        /// <summary>
        /// True when both relative paths are written differently but name one node on a case-insensitive file system
        /// (equal ignoring case, not equal ordinally). The comparer leaves such a pair out of both sides; equal paths are compared as conflicts.
        /// </summary>
        public static bool Compare(string pFirst, string pSecond)
        {
            string first = PathHelper.NormalizeRelativePath(pFirst), second = PathHelper.NormalizeRelativePath(pSecond);
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase) && !string.Equals(first, second, StringComparison.Ordinal);
        }
    }
}
