/*
 * Builds an ISyncHandler from a compared event, the local and remote replicas and a log4net
 * logger.
 */
using log4net;
using SyncLib.Replica;

namespace SyncLib.Syncing
{
    public interface ISyncHandlerFactory
    {
        ISyncHandler CreateHandler(ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ILog syncLog);
    }
}
