namespace SyncLib.Utilities
{
    public static class RelativePathCompare
    {
        /// <summary>
        /// True when both relative paths name the same node
        /// </summary>
        public static bool Compare(string pFirst, string pSecond)
        {
            return PathHelper.NormalizeRelativePath(pFirst) == PathHelper.NormalizeRelativePath(pSecond);
        }
    }
}
