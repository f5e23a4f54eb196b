/*
 * Cuts a batch of replica events down to those worth indexing. Repeated paths collapse, and
 * entries inside an indexed directory drop out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SyncLib.Replica;

namespace SyncLib.Utilities
{
    public static class PathOptimizer
    {
        /// <summary>
        /// The events to index: each path once, and none under a directory that is indexed itself
        /// </summary>
        public static List<IReplicaEvent> optimizePaths(List<IReplicaEvent> pEvents)
        {
            // Each group keeps its last event, so the latest event for a path wins.
            var unique = pEvents
                .GroupBy(e => PathHelper.NormalizeRelativePath(e.Path))
                .Select(g => g.Last())
                .ToList();
            // A directory is known by its node type, or otherwise by checking the disk.
            var directories = unique
                .Where(e => e.NodeType == NodeType.Directory || (e.FullPath != null && Directory.Exists(e.FullPath)))
                .Select(e => PathHelper.NormalizeRelativePath(e.Path))
                .ToList();
            return unique.Where(e =>
            {
                string path = PathHelper.NormalizeRelativePath(e.Path);
                // An empty directory path is the root and removes every nonempty path.
                return !directories.Any(d => d.Length > 0 && path.StartsWith(d + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    && !(directories.Contains("") && path.Length > 0);
            }).ToList();
        }
    }
}
