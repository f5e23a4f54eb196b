/*
 * The contract both sides of a sync share. A replica exposes its workspace name, a cancellation
 * token and sync timers. It answers node, file and directory lookups by relative path, and applies
 * adds, updates, deletes and node updates. Add and update calls take the other IReplica as a
 * parameter. SyncRequest and FullSyncRequired each return a bool paired with a string. Events are
 * read through GetNewEvents and reported through EventHandled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SyncLib.Database;
using SyncLib.Syncing;
using SyncLib.Utilities;
using NomadeskLibrsync.NomadeskFile;

namespace SyncLib.Replica
{
    public interface IReplica
    {
        string WorkspaceName { get; }

        /// <summary>
        /// This is the only settable property here, and no method takes a token of its own, so it
        /// is the only cancellation input the interface exposes.
        /// </summary>
        CancellationToken SyncCancellationToken { get; set; }

        ISyncTimerComponent SyncTimers { get; }


        #region Getters

        INodeInfo GetNode(string pRelativePath);

        bool NodeExists(string pRelativePath);

        #endregion

        #region Events
        void ClearEvents();

        void IndexFullArchive();
       
        #endregion

        #region Sync

        /// <summary>
        /// Takes no workspace name, unlike IFileSystemActions.SyncRequest; the meaning of the
        /// string part is left to the implementation.
        /// </summary>
        Tuple<bool, string> SyncRequest();

        Tuple<bool, string> FullSyncRequired();
        #endregion

        #region Actions
        void EventHandled(Event @event);

        void Delete(string pRelativePath, NodeType pNodeType);

        void AddFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);

        void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);

        /// <summary>
        /// The delta is passed in, for example one returned by GetFileDelta for a signature from
        /// GetFileSignature.
        /// </summary>
        void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, NmdFileDelta delta, Action LoadCompleted = null);

        void AddDirectory(IDirectoryNode pNode);

        List<IFileNode> GetFiles(string pRelativePath);

        List<IDirectoryNode> GetDirectories(string pRelativePath);

        IFileNode GetFileNode(string pRelativePath);

        IDirectoryNode GetDirectoryNode(string pRelativePath);

        void UpdateNode(INodeInfo pNode);

/// <summary>
/// The start and end bytes are longs, so offsets past the int limit of about 2 GB can be given.
/// </summary>
byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte);

        NmdFileSignature GetFileSignature(string pRelativePath);

        NmdFileDelta GetFileDelta(string pRelativePath, NmdFileSignature signature);
        #endregion

        #region Sync

        /// <summary>
        /// Takes no arguments, unlike IEventRepository.GetNewEvents, which needs a workspace, a
        /// location and accounts.
        /// </summary>
        List<Event> GetNewEvents();

		List<INodeInfo> GetNodes(string pRelativePath);
		#endregion
	}
}
