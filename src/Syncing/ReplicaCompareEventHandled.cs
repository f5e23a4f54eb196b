/*
 * Callback signature that passes an Event once its comparison has been handled.
 */
using SyncLib.Database;

namespace SyncLib.Syncing
{
    public delegate void ReplicaCompareEventHandled(Event pEvent);
}
