/*
 * Normalizes the root, temp folder and archive path to absolute form once, then tests each path
 * against those exclusions. The list overloads run each element's relative path through the same
 * test and keep what passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyncLib.Database;
using SyncLib.Replica;

namespace SyncLib.Utilities
{
    /// <summary>
    /// Leaves out the paths a replica keeps for itself: its temp folder and its archive files.
    /// Filter(path, ...) is true for a path to leave out; the list overloads return what is kept.
    /// </summary>
    public class PathFilter
    {
        private readonly string _RootPath;
        private readonly List<string> _ExcludedPaths;

        public PathFilter(string pRootPath, string pTempDirectoryPath, string pArchivePath)
        {
            _RootPath = PathHelper.NormalizeAbsolutePath(Path.GetFullPath(pRootPath));
            // Null or empty paths are dropped, so a replica with no temp folder or archive gets no
            // exclusion for it.
            _ExcludedPaths = new[] { pTempDirectoryPath, pArchivePath }
                .Where(p => !string.IsNullOrEmpty(p))
                .Select(p => PathHelper.NormalizeAbsolutePath(Path.GetFullPath(p)))
                .ToList();
        }

        public bool Filter(string pPath, bool pIsFullPath)
        {
            // Relative paths are joined to the root first, so both kinds are compared with the
            // same absolute forms.
            string fullPath = pIsFullPath
                ? PathHelper.NormalizeAbsolutePath(pPath)
                : PathHelper.NormalizeAbsolutePath(_RootPath + Path.DirectorySeparatorChar + PathHelper.NormalizeRelativePath(pPath));
            // Excluded means equal to an exclusion, under it, or starting with it plus a hyphen,
            // compared case-sensitively. With separator '/' and archive /r/db, /r/db/x and
            // /r/db-wal match but /r/dbx does not.
            return _ExcludedPaths.Any(excluded =>
                fullPath == excluded
                || fullPath.StartsWith(excluded + Path.DirectorySeparatorChar, StringComparison.Ordinal)
                || fullPath.StartsWith(excluded + "-", StringComparison.Ordinal));
        }

        public List<string> Filter(List<string> pPaths)
        {
            return pPaths.Where(p => !Filter(p, false)).ToList();
        }

        public List<Event> Filter(List<Event> pEvents)
        {
            return pEvents.Where(e => !Filter(e.Path, false)).ToList();
        }

        public List<INodeInfo> Filter(List<INodeInfo> pNodes)
        {
            return pNodes.Where(n => !Filter(n.RelativePath, false)).ToList();
        }

        public List<Database.Node> Filter(List<Database.Node> pNodes)
        {
            return pNodes.Where(n => !Filter(n.Path, false)).ToList();
        }

        public List<IReplicaEvent> Filter(List<IReplicaEvent> pEvents)
        {
            return pEvents.Where(e => !Filter(e.Path, false)).ToList();
        }
    }
}
