/*
 * Overall outcome of a sync run. It covers success, skipped or failed paths, fatal errors,
 * cancellation, no connection, refusal by the local or remote side, and a failed comparison or
 * sync report. Success is 0 and so it is the default value.
 */
using System.Runtime.Serialization;
using log4net;

namespace SyncLib.Syncing
{
    public enum SyncResult
    {
        [EnumMember]
        Success,

        [EnumMember]
        PathsSkipped,

        [EnumMember]
        PathsFailed,

        [EnumMember]
        FatalError,

        [EnumMember]
        Cancelled,

        [EnumMember]
        NoConnection,

        [EnumMember]
        SyncNotAllowedByLocal,

        [EnumMember]
        SyncNotAllowedByRemote,
        
        [EnumMember]
        ComparisonFailed,
        
        [EnumMember]
        SyncReportFailed,
    }
}
