/*
 * Whether a sync is a full sync or a path sync, as passed to IRemoteReplica.SyncReport; FullSync
 * is 0 and so it is the default.
 */
using System.Runtime.Serialization;

namespace SyncLib.Syncing
{
    public enum SyncType
    {
        [EnumMember]
        FullSync,

        [EnumMember]
        PathSync

    }
}
