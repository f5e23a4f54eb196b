/*
 * Abstract base listing what every sync replica must do: look up and list nodes, add, update and
 * delete files and directories, fetch byte ranges, rsync signatures and deltas, and handle sync
 * requests and events. It holds only the workspace name, the sync timers and a cancellation token,
 * which RemoteReplica passes to most of its requests.
 */
using System;
using System.Collections.Generic;
using SyncLib.Database;
using SyncLib.Syncing;

namespace SyncLib.Replica
{
    public abstract class Replica : IReplica
    {
        public ISyncTimerComponent SyncTimers { get; protected set; }

        public string WorkspaceName { get; protected set; }
        /// <summary>
        /// The public setter lets callers assign a token before operations run; left unset it is
        /// the default token, which never cancels.
        /// </summary>
        public virtual System.Threading.CancellationToken SyncCancellationToken { get; set; }
        public abstract bool NodeExists(string pRelativePath);
        public abstract INodeInfo GetNode(string pRelativePath);
        public abstract void ClearEvents();
        public abstract void IndexFullArchive();
        /// <summary>
        /// Returns a flag and a string; in RemoteReplica the string is the sync ID when allowed,
        /// else the refusal reason.
        /// </summary>
        public abstract Tuple<bool, string> SyncRequest();
        public abstract Tuple<bool, string> FullSyncRequired();
        public abstract void EventHandled(Event @event);
        public abstract void Delete(string pRelativePath, NodeType pNodeType);
        public abstract void AddFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);
        public abstract void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, Action LoadCompleted = null);
        public abstract void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, NomadeskLibrsync.NomadeskFile.NmdFileDelta delta, Action LoadCompleted = null);
        public abstract void AddDirectory(IDirectoryNode pNode);
        public abstract List<IFileNode> GetFiles(string pRelativePath);
        public abstract List<IDirectoryNode> GetDirectories(string pRelativePath);
        public abstract IFileNode GetFileNode(string pRelativePath);
        public abstract IDirectoryNode GetDirectoryNode(string pRelativePath);
        public abstract void UpdateNode(INodeInfo pNode);
        public abstract byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte);
        public abstract NomadeskLibrsync.NomadeskFile.NmdFileSignature GetFileSignature(string pRelativePath);
        public abstract NomadeskLibrsync.NomadeskFile.NmdFileDelta GetFileDelta(string pRelativePath, NomadeskLibrsync.NomadeskFile.NmdFileSignature signature);

        public abstract List<Event> GetNewEvents();
        public abstract List<INodeInfo> GetNodes(string pRelativePath);
    }
}
