/*
 * Event description extended with sync direction, sync status, path type and a high-priority flag.
 */
namespace SyncLib.Database
{
    public interface IClientEventInfo : IEventInfo
    {
        SyncDirection SyncDirection { get; set; }
        SyncStatus SyncStatus { get; set; }
        SyncPathType SyncType { get; set; }
        bool HighPriority { get; set; }
    }
}
