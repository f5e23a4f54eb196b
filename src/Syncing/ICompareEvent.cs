/*
 * An Event being compared. SetConflict takes the local and the remote Event, ConflictTypes gives
 * an EventConflict value, and ResolveConflict settles the conflict. Force is the only settable
 * property.
 */
using SyncLib.Database;

namespace SyncLib.Syncing
{
	public interface ICompareEvent
	{
		Event Event { get; }

		bool Negotiate { get; }

		bool IsConflict { get; }

		bool Force { get; set; }

		EventConflict ConflictTypes { get; }

		void SetConflict(Event local, Event remote);

		void ResolveConflict();
	}
}
