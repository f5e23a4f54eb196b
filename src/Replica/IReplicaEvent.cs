/*
 * A change seen by a replica: event type, Path and FullPath, sync path type and node type, all
 * settable.
 */
using System;

namespace SyncLib.Replica
{
	public interface IReplicaEvent
	{
		ReplicaEventType EventType { get; set; }

		String Path { get; set; }

		String FullPath { get; set; }

		SyncPathType SyncPathType { get; set; }

		NodeType NodeType { get; set; }

	}
}
