/*
 * Event info that also carries a SyncPathType value, read and written through SyncType.
 */
namespace SyncLib.Database
{
	public interface IReplicaEventInfo : IEventInfo
	{
		SyncPathType SyncType { get; set; }

	}
}
