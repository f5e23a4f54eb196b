/*
 * Callback signature that carries the Event for which a conflict was detected.
 */
using SyncLib.Database;

namespace SyncLib.Syncing
{
	public delegate void ConflictDetected(Event pEvent);
}
