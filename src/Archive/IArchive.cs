using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using SyncLib.Database;
using SyncLib.Syncing;
using SyncLib.Replica;
using System;
using NomadeskLibrsync.NomadeskFile;

namespace SyncLib.Archive
{

    /// <summary>
    /// Contract for a local archive of nodes and sync events. Archives that can be shut down also
    /// implement IArchiveClosable.
    /// </summary>
    public interface IArchive
    {
        bool EnableAddEvent { get; set; }
        bool IsUpdating { get; }
        bool CanSaveEvents { get; set; }
        bool CanSaveNodes { get; set; }
        bool CanDeleteEvents { get; set; }
        bool CanDeleteNodes { get; set; }
        bool UsePathFilter { get; set; }

        ISyncTimerComponent SyncTimers { get; set; }
        ILocalReplica Replica { get; }

        event EventHandler IndexingCompleted;
        event EventHandler IndexingStarted;

        /// <summary>
        /// Returns the node for the relative path.
        /// </summary>
        /// <param name="pRelativePath"></param>
        /// <param name="pFromFilesystem"></param>
        /// <returns></returns>
        INodeInfo GetNode(string pRelativePath, bool pFromFilesystem = false);

        /// <summary>
        /// Returns the nodes for all nodes that has a path starting with the path in pRelativePath.
        /// </summary>
        /// <param name="pRelativePath"></param>
        /// <param name="pFromFilesystem"></param>
        /// <returns></returns>
        List<INodeInfo> GetNodes(string pRelativePath, bool pFromFilesystem = false);

        /// <summary>
        /// Indexes only the given events, each paired with its node. The overload below takes
        /// events alone, and StartFullIndex indexes everything.
        /// </summary>
        void StartIndex(Dictionary<IReplicaEvent, INodeInfo> pPaths);
        void StartIndex(IEnumerable<IReplicaEvent> pEvents);
        void StartFullIndex();
        
        List<Event> GetNewEvents();
        void ClearEvents();

        List<Event> CreateEvents(IEnumerable<string> paths, IEventInfo info);

        Event CreateEvent(string path, IEventInfo info);

        void ResetEvents();

        void UpdateEvents(List<Database.Event> pEvents);

        void DeleteEventByPath(string path);

        void DeleteEventByStatus(SyncStatus status);

        void SetEventStatus(string path, SyncStatus status);

        void SetEventStatusForAll(SyncStatus status);

        void ClearEvent(string path);

        /// <summary>
        /// The predicate is an expression tree, so a query provider can translate it rather than
        /// run it in memory.
        /// </summary>
        int EventCount(Expression<Func<Event, bool>> predicate);

        List<Event> GetEventByStatusAndDirection(IEventInfo info);
        List<Event> GetEventByStatusAndDirectionWithPrio(IEventInfo info);

        void CreateEventIfParentExists(string filePath);

        void UpdateNode(INodeInfo pParentNode, INodeInfo pInfo);

        void DeleteNode(string pPath, string pWorkspace, NodeType pType);
        /// <summary>
        /// Like GetNode, this reads from the archive by default and from the filesystem only when
        /// pFromFilesystem is true.
        /// </summary>
        bool NodeExists(string pRelativePath, bool pFromFilesystem = false);

        /// <summary>
        /// Is a full sync required?
        /// </summary>
        /// <returns></returns>
        Tuple<bool, string> FullSyncRequired();
        /// <summary>
        /// Notifies the other end to do a sync from this archive right now.
        /// </summary>
        Tuple<bool, string> SyncRequest();

        //SPECIAL METHODS FOR ARCHIVES
        void Delete(string pRelativePath, NodeType pNodeType);

        /// <summary>
        /// LoadCompleted is optional and defaults to null, so callers may pass no completion
        /// callback.
        /// </summary>
        void AddFile(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null);

        void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null);

        /// <summary>
        /// Rsync-style update. The overload below takes a delta the caller already has.
        /// </summary>
        void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);

        void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, NmdFileDelta delta, Action LoadCompleted = null);

        void AddDirectory(IDirectoryNode pNode);

        List<IFileNode> GetFiles(string pRelativePath);

        List<IDirectoryNode> GetDirectories(string pRelativePath);

        IFileNode GetFileNode(string pRelativePath);

        IDirectoryNode GetDirectoryNode(string pRelativePath);

        void UpdateNode(INodeInfo pNode);

        /// <summary>
        /// Retuns the file as a byte array
        /// </summary>
        /// <param name="pNode">File to return</param>
        /// <param name="pStartByte">Start byte number, must be greater or equal to 0</param>
        /// <param name="pEndByte">End byte number, must be higher than the start byte</param>
        /// <returns></returns>
        byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte);
    }

    /// <summary>
    /// Kept apart from IArchive so only archives that need shutdown expose Close. cancelIndexing
    /// lets the caller choose whether a running index is cancelled.
    /// </summary>
    public interface IArchiveClosable 
    {
        void Close(bool cancelIndexing);
    }
}
