/*
 * Remote side of a replica, which adds a sync report returning a double plus its own delta and
 * UpdateFileRsync forms. Its GetFileDelta takes only a path, while IReplica's GetFileDelta also
 * takes a signature.
 */
using NomadeskLibrsync.NomadeskFile;
using SyncLib.Syncing;

namespace SyncLib.Replica
{
    public interface IRemoteReplica : IReplica
    {
        double SyncReport(bool pUpdateTimers, SyncResult pSyncResult, SyncType pSyncType);
        NmdFileDelta GetFileDelta(string pRelativePath);
        void UpdateFileRsync(Database.IFileNode pNode, IReplica pRemoteReplica, System.Action LoadCompleted = null);
    }
}
