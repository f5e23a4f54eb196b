/*
 * Reconciles the archive database's node records with what is on disk under a replica root. A run
 * starts from the root, from replica events or from a list of nodes. Each run stores a persisted
 * "Updating" setting, walks the directory tree depth-first with an explicit stack, compares each
 * directory's disk children with its archived children, and writes additions, deletions and
 * replacements through short-lived archive units of work. If "Updating" is still true when a run
 * starts, the run becomes a full scan from the root. IndexingStarted and IndexingCompleted bracket
 * each run, and an in-memory path list lets callers mark relative paths as being updated.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Linq;
using DB;
using DB.Context;
using log4net;
using SyncLib.Database;
using SyncLib.Ioc;
using SyncLib.Node;
using SyncLib.Replica;
using SyncLib.Utilities;
using Unity;
using Unity.Resolution;

namespace SyncLib.Archive
{
    /// <summary>
    /// One instance serves one archive and its replica; UpdatingPaths lives only in memory, while
    /// the Updating flag is stored in the archive database.
    /// </summary>
    public class ArchiveIndexHelper
    {
        /// <summary>
        /// When this is true at the end of a run, CleanupAfterIndexing leaves the persisted
        /// Updating setting set, so the next StartIndex becomes a full scan from the root.
        /// </summary>
        private bool _StopIndexing;

        private IArchive Archive;
        private ILocalReplica Replica;
        private IFileSystemActions FileSystemActions;
        /// <summary>
        /// Passed to every unit of work resolved here; when it is an ISqlLiteInfo, its change
        /// detection and save validation are switched off for the length of a run.
        /// </summary>
        private IDbInfo DbInfo;


        /// <summary>
        /// Per-workspace log from the archive data factory, used for progress messages such as each
        /// scanned directory; failures go to the static Log instead.
        /// </summary>
        private ILog SyncLog;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ArchiveIndexHelper));

        /// <summary>
        /// Raised from the finally path of StartIndex, so it fires even when indexing throws.
        /// </summary>
        public event EventHandler IndexingCompleted;
        /// <summary>
        /// Raised only when StartIndex has a non-empty path list, and before the Updating setting
        /// is written.
        /// </summary>
        public event EventHandler IndexingStarted;

        /// <summary>
        /// Path list to indicate we are updating the path.
        /// This is used by the local client so that it does not update or enter the indexing path to listen for more events.
        /// Example: The client downloaded item A from the select we don't want to resd the event for A and download it again as unchanged.
        /// </summary>
        private List<string> UpdatingPaths { get; set; }

        /// <summary>
        /// Flag to indicate that we are currently updating.
        /// In this state we will stop the sync and indexing events.
        /// </summary>
        public bool IsUpdating
        {
            // Nothing is cached: each read opens a new unit of work and queries the settings
            // table.
            get
            {
                using (var uowArchive = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", DbInfo)))
                {
                    var setting = uowArchive.Settings.GetByName("Updating");
                    //Make sure that we initialize this value so that we dont get stuck in the indexer loop.
                    if (setting == null)
                    {
                        // A missing setting is stored as false and reported as false, so a fresh
                        // database does not send the next run down the forced full-scan path.
                        uowArchive.Settings.SetByName("Updating", false);
                        uowArchive.Complete();
                        return false;
                    }
                    // bool.Parse accepts only "True" or "False" (case-insensitive, surrounding
                    // whitespace allowed); any other stored text throws FormatException.
                    return bool.Parse(setting.Value);
                }
            }
            private set
            {
                // Each assignment commits at once in its own unit of work, so the stored value
                // stands even if the indexing work that follows fails.
                using (var uowArchive = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("base", new ParameterOverride("databaseInfo", DbInfo)))
                {
                    uowArchive.Settings.SetByName("Updating", value);
                    uowArchive.Complete();
                }
            }
        }

        /// <summary>
        /// The replica is read from the archive, so the archive must already expose it; the log is
        /// then resolved with that replica's workspace name.
        /// </summary>
        public ArchiveIndexHelper(IArchive pArchive, IFileSystemActions pFilesystemActions, IDbInfo pDbInfo)
        {
            Archive = pArchive;
            Replica = Archive.Replica;
            FileSystemActions = pFilesystemActions;
            DbInfo = pDbInfo;

            UpdatingPaths = new List<string>();

            var logger = SynclibContainer.Get().Resolve<IArchiveDataFactory>(new ParameterOverrides { { "nmsa", Replica.WorkspaceName } });
            SyncLog = logger.GetLog();
        }

        /// <summary>
        /// Returns if currently any path is updating.
        /// </summary>
        /// <returns></returns>
        private bool IsAnythingUpdating()
        {
            return UpdatingPaths.Count > 0;
        }

        /// <summary>
        /// Exact, case-sensitive string match against paths added through AddPathsToBeUpdated.
        /// </summary>
        public bool IsPathUpdating(string pRelativePath)
        {
            if (UpdatingPaths.Contains(pRelativePath))
                return true;

            return false;
        }

        public bool ArePathsUpdating(List<string> pRelativePaths)
        {
            // True when at least one given path is in the list; an empty argument gives false.
            return pRelativePaths.Any(p => UpdatingPaths.Contains(p));
        }

        public void AddPathsToBeUpdated(List<string> pRelativePaths)
        {
            // Appends as given, so the same path can appear more than once.
            UpdatingPaths.AddRange(pRelativePaths);
        }

        /// <summary>
        /// Every FilterIfNeeded overload hands its input back unchanged when the archive's
        /// UsePathFilter is off; otherwise the replica's path filter decides.
        /// </summary>
        private List<Event> FilterIfNeeded(List<Event> evnt)
        {
            if (Archive.UsePathFilter)
                return Replica.PathFilter.Filter(evnt);
            return evnt;
        }

        private List<INodeInfo> FilterIfNeeded(List<INodeInfo> evnt)
        {
            if (Archive.UsePathFilter)
                return Replica.PathFilter.Filter(evnt);
            return evnt;
        }

        private List<Database.Node> FilterIfNeeded(List<Database.Node> evnt)
        {
            if (Archive.UsePathFilter)
                return Replica.PathFilter.Filter(evnt);
            return evnt;
        }

        /// <summary>
        /// True means the path is skipped by the caller; with filtering off this is false, so
        /// nothing is skipped.
        /// </summary>
        private bool FilterIfNeeded(string path)
        {
            return Archive.UsePathFilter && Replica.PathFilter.Filter(path, false);
        }

        private IEnumerable<string> FilterIfNeeded(IEnumerable<string> paths)
        {
            if (Archive.UsePathFilter)
            {
                return Replica.PathFilter.Filter(paths.ToList());
            }
            return paths;
        }

        /// <summary>
        /// A full index is an ordinary run whose only starting node is the replica root.
        /// </summary>
        public void StartFullIndex()
        {
            var nodes = new List<INodeInfo>
            {
                Replica.Root
            };
            StartIndex(nodes);
        }

        public void StartIndex(IEnumerable<IReplicaEvent> pEvents)
        {
            // Events that cannot be resolved to a node are dropped, not retried.
            var nodes = CreateNodesFromEvents(pEvents);
            StartIndex(nodes);
        }

        public void StartIndex(List<INodeInfo> pPaths)
        {
            // Reads the persisted Updating setting; if it is still set, the requested paths are
            // replaced by the root.
            pPaths = ReturnRootPathIfWeAreUpdatingElseEmpty(pPaths);
            // An empty list ends the call without events or setting changes; filtering comes only
            // afterwards, so a list the filter empties still runs setup and cleanup.
            if (pPaths.Count == 0)
            {
                return;
            }
            var objStart = DateTime.Now;

            pPaths = FilterIfNeeded(pPaths);
            SetupBeforeIndexing();
            // Cleanup sits in finally so the SQLite settings are restored and IndexingCompleted is
            // raised even when IndexNodes throws.
            try
            {
                IndexNodes(pPaths);
            }
            finally
            {
                CleanupAfterIndexing(objStart);
            }
        }

        /// <summary>
        /// A path that exists on disk is read from disk; otherwise it is read from the archive, so
        /// a deleted item still yields a node to reconcile. Lookup failures are logged and that
        /// event is skipped, and a null archive result is dropped.
        /// </summary>
        private List<INodeInfo> CreateNodesFromEvents(IEnumerable<IReplicaEvent> pEvents)
        {
            var nodes = new List<INodeInfo>();
            foreach (var replicaEvent in pEvents)
            {
                if (NodeExistsOnFilesystem(replicaEvent.Path))
                {
                    try
                    {
                        nodes.Add(GetNodeFromFilesystem(replicaEvent.Path));
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed getting disk file info for " + replicaEvent.Path, e);
                    }
                }
                else
                {
                    try
                    {
                        var infoNode = Archive.GetNode(replicaEvent.Path);
                        if (infoNode != null)
                            nodes.Add(infoNode);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed getting archive file info for " + replicaEvent.Path, e);
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Example: a run stores Updating = true in setup and never reaches cleanup; the next call,
        /// whatever paths it was given, scans from Replica.Root.
        /// </summary>
        private List<INodeInfo> ReturnRootPathIfWeAreUpdatingElseEmpty(List<INodeInfo> pPaths)
        {
            if (IsUpdating)
            {
                //We are in updating state but it was not requested to do a full index so we force it. This may happen after a cancel and re-sync.
                //This shouldn't happen, but we will recover if that happens.
                Log.Error("Archiving is in updating state but no update is in progress!!!");
                Log.Error("Initiating full scan");
                pPaths = new List<INodeInfo> { Replica.Root };
            }
            return pPaths;
        }

        private void SetupBeforeIndexing()
        {
            if (DbInfo is ISqlLiteInfo)
            {
                var sqlServer = DbInfo as ISqlLiteInfo;
                sqlServer.AutoDetectChangesEnabled = false;
                sqlServer.ValidateOnSaveEnabled = false;
            }

            // Listeners are notified before Updating is stored, so a handler reading IsUpdating
            // still sees the previous value.
            if (IndexingStarted != null) IndexingStarted(this, new EventArgs());

            SyncLog.Info("----- Start indexing -----");

            IsUpdating = true;
        }

        private void CleanupAfterIndexing(DateTime objStart)
        {
            if (DbInfo is ISqlLiteInfo)
            {
                var sqlServer = DbInfo as ISqlLiteInfo;
                sqlServer.AutoDetectChangesEnabled = true;
                sqlServer.ValidateOnSaveEnabled = true;
            }

            // A stopped run leaves Updating set, which forces the next run to a full scan.
            if (!_StopIndexing)
                IsUpdating = false;

            if (IndexingCompleted != null) IndexingCompleted(this, new EventArgs());
            // Elapsed time uses local DateTime.Now taken at the start of StartIndex.
            SyncLog.Info(string.Format("----- Finished indexing [{0} seconds] -----",
                (DateTime.Now - objStart).TotalSeconds));
        }

        /// <summary>
        /// Nodes come off a stack last-in, first-out, so subdirectories pushed for one directory
        /// are finished before siblings lower in the stack: a depth-first walk without recursion.
        /// Each popped node other than the root is first reconciled on its own; then, if it is a
        /// directory, its children are compared and its subdirectories are pushed.
        /// </summary>
        public void IndexNodes(IEnumerable<INodeInfo> pPaths)
        {
            var nodes = new Stack<INodeInfo>(pPaths);

            while(nodes.Count > 0)
            {
                var node = nodes.Pop();
                var lstRemovedNodesArchive = new List<INodeInfo>();
                var lstUpdates = new List<INodeInfo>();

                // Existence is tested on the absolute Path with System.IO, while listings go
                // through FileSystemActions by relative path.
                var bFileOrDirExist = File.Exists(node.Path) || Directory.Exists(node.Path);

                // The root never gets a record of its own; only its contents do.
                if (node.Path != Replica.Root.Path)
                {
                    using (var uowArchive = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive", 
                                            new ParameterOverrides 
                                                { { "databaseInfo", DbInfo },
                                                  { "nmsa", Replica.WorkspaceName } }))
                    {
                        var archiveNode = Archive.GetNode(node.RelativePath);
                        if(!bFileOrDirExist)
                        {
                            // A node missing on disk loses its single record here; for a
                            // directory, the block below also calls DeleteTree for it.
                            uowArchive.Nodes.DeleteNode(node.RelativePath, Replica.WorkspaceName, node.Type);
                        }
                        else
                        {
                            if (archiveNode == null)
                            {
                                // The parent is looked up in the archive; an empty ParentPath
                                // marks a top-level item, whose parent is the replica root.
                                var parentInfoNode = !String.IsNullOrEmpty(node.ParentPath) ? Archive.GetNode(node.ParentPath) : Replica.Root;
                                uowArchive.Nodes.Add(new Database.Node(node, parentInfoNode.RelativePath, Replica.WorkspaceName));
                            }
                            else if (archiveNode != null && !AreNodesEqual(node, archiveNode))
                            {
                                var parentInfoNode = !String.IsNullOrEmpty(node.ParentPath) ? Archive.GetNode(node.ParentPath) : Replica.Root;

                                // A changed file is saved with an empty hash rather than whatever
                                // hash the node carried.
                                if (node.Type == NodeType.File)
                                    (node as IFileNode).Hash = string.Empty;

                                Archive.UpdateNode(parentInfoNode, node);
                            }
                        }
                        // Commits the node's own change before any child work starts.
                        uowArchive.Complete();

                        // Files have no children, so the walk moves on; a missing file is fully
                        // handled above.
                        if (node.Type == NodeType.File)
                            continue;

                    }
                }

                // Reached only for directories and the root: a missing one is removed with
                // DeleteTree, and nothing below it is scanned.
                if(!bFileOrDirExist)
                {
                    using (var uowArchive = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive", 
                                            new ParameterOverrides 
                                                { { "databaseInfo", DbInfo },
                                                  { "nmsa", Replica.WorkspaceName } }))
                    {
                        uowArchive.Nodes.DeleteTree(node.RelativePath, Replica.WorkspaceName);
                        uowArchive.Complete();
                    }
                    continue;
                }

                SyncLog.Info(string.Format("Scanning {0}",node.Path));

                // Only the disk listing goes through the path filter; the archived listing does
                // not, so an archived child the filter hides ends up in the removal list.
                var files = FilterIfNeeded(GetNodesFromFilesystem(node.RelativePath));
                var archive = Archive.GetNodes(node.RelativePath);
                // Except uses the nodes' own equality, so a node whose properties changed appears
                // on both sides with the same relative path.
                var nodeUpdates = files.Except(archive).ToList();
                lstRemovedNodesArchive = archive.Except(files).ToList();

                //Check for updates
                lstUpdates = nodeUpdates.Where(n => lstRemovedNodesArchive.Any(n2 => n.RelativePath == n2.RelativePath)).ToList();
                // Example: disk holds changed a.txt and b.txt, while the archive holds old a.txt,
                // b.txt and c.txt. Except gives new = {a.txt} and removed = {old a.txt, c.txt}.
                // a.txt matches by relative path, so updates = {a.txt}, new ends empty and removed
                // keeps only c.txt.
                nodeUpdates.RemoveAll(n => lstUpdates.Any(n2 => n.RelativePath == n2.RelativePath));
                lstRemovedNodesArchive.RemoveAll(n => lstUpdates.Any(n2 => n.RelativePath == n2.RelativePath));
                //END

                //Save the non-existing nodes, deleted nodes and updated nodes.
                if (nodeUpdates.Count > 0 || lstRemovedNodesArchive.Count > 0 || lstUpdates.Count > 0)
                {
                    // Each change is committed on its own with Complete, so a failure part way
                    // through leaves the earlier changes saved.
                    using (var uowArchive = SynclibContainer.Get().Resolve<IArchiveUnitOfWork>("archive", 
                                            new ParameterOverrides 
                                                { { "databaseInfo", DbInfo },
                                                  { "nmsa", Replica.WorkspaceName } }))
                    {
                        var existingUpdatedNodes = new List<string>();

                        //Save update requests
                        if (lstUpdates.Count > 0)
                        {
                            // Each element is cast to NodeInfo; an element of another INodeInfo
                            // type raises InvalidCastException.
                            foreach (NodeInfo fileNode in lstUpdates)
                            {
                                if (fileNode.Type != NodeType.Directory)
                                {
                                    var archivedNode = Archive.GetNode(fileNode.RelativePath);
                                    // A file must be found on disk as an IFileNode and also in the
                                    // archive; otherwise IndexNodes stops with an exception, and
                                    // StartIndex's finally still runs cleanup.
                                    if (GetNodeFromFilesystem(fileNode.RelativePath) as IFileNode == null ||
                                        archivedNode == null)
                                    {
                                        throw new Exception("Unable to find local or archived node");
                                    }
                                }

                                // An update is done as a DeleteTree by relative path, followed by
                                // adding the current node with this directory as parent.
                                uowArchive.Nodes.DeleteTree(fileNode.RelativePath, Replica.WorkspaceName);
                                uowArchive.Nodes.Add(new Database.Node(fileNode, node.RelativePath, Replica.WorkspaceName));
                                existingUpdatedNodes.Add(fileNode.Path);
                                uowArchive.Complete();
                                SyncLog.Info(string.Format("{0} updated: {1}", fileNode.Type.ToString(), fileNode.Path));
                            }
                        }

                        //Save new nodes
                        foreach (var fileNode in nodeUpdates)
                        {
                            if (!existingUpdatedNodes.Contains(fileNode.RelativePath))
                            {
                                uowArchive.Nodes.Add(new Database.Node(fileNode, node.RelativePath, Replica.WorkspaceName));
                                uowArchive.Complete();
                                SyncLog.Info(string.Format("New {0}: {1}", fileNode.Type.ToString(), fileNode.Path));
                            }
                        }

                        //Save Delete nodes
                        foreach (var fileNode in lstRemovedNodesArchive)
                        {
                            if (!existingUpdatedNodes.Contains(fileNode.RelativePath))
                            {
                                // Removed directories go through DeleteTree, removed files through
                                // DeleteByPath.
                                if (fileNode.Type == NodeType.Directory)
                                {
                                    uowArchive.Nodes.DeleteTree(fileNode.RelativePath, Replica.WorkspaceName);
                                }
                                else
                                {
                                    uowArchive.Nodes.DeleteByPath(fileNode.RelativePath, Replica.WorkspaceName);
                                }

                                uowArchive.Complete();
                                SyncLog.Info(string.Format("{0} deleted: {1}", fileNode.Type.ToString(), fileNode.Path));
                            }
                        }

                        uowArchive.Complete();
                    }
                }

                // Only directories found on disk are pushed, so archived-only directories are
                // removed above rather than walked.
                if(node.Type == NodeType.Directory)
                {
                    foreach (var subNode in files.Where(n => n.Type == NodeType.Directory))
                    {
                        //This check is needed so we dont index archived folders
                        //Example: Access authorized folder has archived folder within it. We must not scan it since it contains sub folders belonging to some other authorized folder
                        if (FilterIfNeeded(subNode.RelativePath)) continue;

                        nodes.Push(subNode);
                    }
                }
            }
        }

        /// <summary>
        /// File nodes are compared through IFileNode's Equals after an as cast, so the left node
        /// must really be an IFileNode; other nodes use INodeInfo's Equals.
        /// </summary>
        private bool AreNodesEqual(INodeInfo pLeftNode, INodeInfo pRightNode)
        {
            if (pLeftNode.Type == NodeType.File)
                return (pLeftNode as IFileNode).Equals(pRightNode as IFileNode);

            return pLeftNode.Equals(pRightNode);
        }

        /// <summary>
        /// These helpers pass the relative path straight to FileSystemActions.
        /// </summary>
        private bool NodeExistsOnFilesystem(string pRelativePath)
        {
            return FileSystemActions.NodeExists(pRelativePath);
        }

        private INodeInfo GetNodeFromFilesystem(string pRelativePath, bool pUseFilesystem = false)
        {
            return FileSystemActions.GetNode(pRelativePath);
        }

        private List<INodeInfo> GetNodesFromFilesystem(string pRelativePath)
        {
            return FileSystemActions.GetNodes(pRelativePath);
        }
    }
}
