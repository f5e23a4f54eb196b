using System.IO;
using System.Text.RegularExpressions;

namespace SyncLib.Utilities
{
    /// <summary>
    /// One canonical form for paths: Path.DirectorySeparatorChar between parts ('\' and '/' are both read
    /// as separators), no doubled and no trailing separator; relative paths have no leading separator
    /// and the root is "".
    /// </summary>
    public static class PathHelper
    {
        private static readonly string Separator = Path.DirectorySeparatorChar.ToString();

        public static string NormalizeRelativePath(string pPath)
        {
            if (pPath == null)
                return "";
            // Null gives "". Leading and trailing separators are removed, so "/a//b/" gives "a/b"
            // with the platform separator.
            return NormalizeSeparators(pPath).Trim(Path.DirectorySeparatorChar);
        }

        public static string NormalizeAbsolutePath(string pPath)
        {
            if (pPath == null)
                return null;
            string path = NormalizeSeparators(pPath);
            // A lone root separator is kept: "/" and "//" both give "/" rather than "".
            return path.Length > 1 ? path.TrimEnd(Path.DirectorySeparatorChar) : path;
        }

        /// <summary>
        /// The relative path of the parent of a relative path, "" for a child of the root
        /// </summary>
        public static string GetParent(string pRelativePath)
        {
            string path = NormalizeRelativePath(pRelativePath);
            int index = path.LastIndexOf(Path.DirectorySeparatorChar);
            // "a/b/c" gives "a/b"; "a" has no separator and gives "".
            return index < 0 ? "" : path.Substring(0, index);
        }

        private static string NormalizeSeparators(string pPath)
        {
            return Regex.Replace(pPath, @"[\\/]+", Separator);
        }
    }
}
