/*
 * Declares the file operations a replica runs against its storage. It reads nodes, files and
 * directories by relative path, and adds, updates and deletes them. It also produces file
 * signatures and deltas for the UpdateFileRsync calls. Unlike in IReplica, the add and update
 * calls here also take an IVirusScanningTask.
 */
using System;
using System.Collections.Generic;
using SyncLib.Database;
using NomadeskLibrsync.NomadeskFile;

namespace SyncLib.Replica
{
    public interface IFileSystemActions
    {

        int GetHashCode();

          INodeInfo GetNode(string pRelativePath);

          List<INodeInfo> GetNodes(string pRelativePath);

        bool NodeExists(string pRelativePath);

        /// <summary>
        /// Unlike IReplica.SyncRequest, this takes the workspace name explicitly.
        /// </summary>
        Tuple<bool, string> SyncRequest(string pWorkspaceName);

        void Delete(string pRelativePath, NodeType pNodeType);

        /// <summary>
        /// LoadCompleted and pShortcutCandidate default to null, so a caller may pass only the
        /// node, the other replica and the scan task.
        /// </summary>
        void AddFile(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null,IFileNode pShortcutCandidate=null);

        void UpdateFile(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null, IFileNode pShortcutCandidate = null);

        void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, Action LoadCompleted = null);
        void UpdateFileRsync(IFileNode pNode, IReplica pRemoteReplica, IVirusScanningTask pVirusScan, NmdFileDelta delta, Action LoadCompleted = null);
        void AddDirectory(IDirectoryNode pNode);

        List<IFileNode> GetFiles(string pRelativePath);

        List<IDirectoryNode> GetDirectories(string pRelativePath);

        IFileNode GetFileNode(string pRelativePath);

        IDirectoryNode GetDirectoryNode(string pRelativePath);

        void UpdateNode(INodeInfo pNode);

        byte[] GetFile(IFileNode pNode, long pStartByte, long pEndByte);

        /// <summary>
        /// GetFileDelta takes an NmdFileSignature, such as one returned here, and returns an
        /// NmdFileDelta that the second UpdateFileRsync overload accepts.
        /// </summary>
        NmdFileSignature GetFileSignature(string pRelativePath);

        NmdFileDelta GetFileDelta(string pRelativePath, NmdFileSignature signature);
    }
}
