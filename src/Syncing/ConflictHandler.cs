using SyncLib.Database;
using System.Collections.Generic;
using System.Linq;

namespace SyncLib.Syncing
{
    /// <summary>
    /// Resolves conflicts by rewriting each conflict event in place and moving it from the conflict
    /// list to the event list. Every conflict passed in must have ConflictTypes set, or the filters
    /// below throw.
    /// </summary>
    internal static class ConflictHandler
    {
        /// <summary>
        /// Takes a list of sync conflicts and remove all that only have different file properties.
        /// Create new events from them.
        /// If the conflict has local updates then remote updates take priority and vice versa.
        /// This only means that properties are updated. In doubt about content the user still has to intervene.
        /// </summary>
        /// <param name="pEvents">Event list for solved ones</param>
        /// <param name="pConflicts">Current conflicts</param>
        internal static void AutoSolvePropertiesUpdatedConflicts(List<ICompareEvent> pEvents, List<ICompareEvent> pConflicts)
        {

            // PropertiesUpdated on local vs. *
            foreach (ICompareEvent propertiesUpdatedConflict in pConflicts.Where(ce => ce.ConflictTypes.LocalEventType == EventType.PropertiesUpdated).ToList())
            {
                // Each conflict is removed in every branch, which is why the loop runs over a
                // ToList copy: removing from a list while enumerating it throws. Local wins
                // against a remote delete or a remote properties update; otherwise the remote
                // event type is pulled to the client.
                if (propertiesUpdatedConflict.ConflictTypes.RemoteEventType == EventType.Deleted)
                {
                    // Use local properties
                    pEvents.Add(GetConflictSolution(propertiesUpdatedConflict, propertiesUpdatedConflict.ConflictTypes.LocalEventType, SyncDirection.ClientToServer, SyncPathType.LocalChange));
                    pConflicts.Remove(propertiesUpdatedConflict);
                }
                else if (propertiesUpdatedConflict.ConflictTypes.RemoteEventType == EventType.PropertiesUpdated)
                {
                    // Use local properties
                    pEvents.Add(GetConflictSolution(propertiesUpdatedConflict, propertiesUpdatedConflict.ConflictTypes.LocalEventType, SyncDirection.ClientToServer, SyncPathType.LocalChange));
                    pConflicts.Remove(propertiesUpdatedConflict);
                }
                else
                {
                    // Use remote properties
                    pEvents.Add(GetConflictSolution(propertiesUpdatedConflict, propertiesUpdatedConflict.ConflictTypes.RemoteEventType, SyncDirection.ServerToClient, SyncPathType.RemoteChange));
                    pConflicts.Remove(propertiesUpdatedConflict);
                }
            }

            // * vs. PropertiesUpdated on remote. And no local PropertiesUpdated
            foreach (ICompareEvent propertiesUpdatedConflict in pConflicts.Where(ce => ce.ConflictTypes.RemoteEventType == EventType.PropertiesUpdated).ToList())
            {
                // This filter runs after the first loop's removals. A local delete yields to the
                // remote properties; any other local event type is pushed to the server.
                if (propertiesUpdatedConflict.ConflictTypes.LocalEventType == EventType.Deleted)
                {
                    // Don't use local changes - instead apply the remote properties
                    pEvents.Add(GetConflictSolution(propertiesUpdatedConflict, propertiesUpdatedConflict.ConflictTypes.RemoteEventType, SyncDirection.ServerToClient, SyncPathType.RemoteChange));
                    pConflicts.Remove(propertiesUpdatedConflict);
                }
                else if (propertiesUpdatedConflict.ConflictTypes.LocalEventType == EventType.PropertiesUpdated)
                {
                    // Use local properties
                    pEvents.Add(GetConflictSolution(propertiesUpdatedConflict, propertiesUpdatedConflict.ConflictTypes.LocalEventType, SyncDirection.ClientToServer, SyncPathType.LocalChange));
                    pConflicts.Remove(propertiesUpdatedConflict);
                }
                else
                {
                    // Use local properties
                    pEvents.Add(GetConflictSolution(propertiesUpdatedConflict, propertiesUpdatedConflict.ConflictTypes.LocalEventType, SyncDirection.ClientToServer, SyncPathType.LocalChange));
                    pConflicts.Remove(propertiesUpdatedConflict);
                }
            }
        }


        /// <summary>
        /// Resolve the pConflicts list by creating events in pEvents, based on the event type!
        /// </summary>
        /// <param name="pEvents">Event list for solved ones</param>
        /// <param name="pConflicts">Current conflicts</param>
        internal static void AutosolveAllConflicts(List<ICompareEvent> pEvents, List<ICompareEvent> pConflicts)
        {
            // If one is change and the other one is delete
            // Prioritize changes i.e. don't delete
            // * vs. Delete
            foreach (ICompareEvent deleteEventConflict in pConflicts.ToList())
            {
                // Checked before the remote delete, so when both sides deleted, Deleted is applied
                // from server to client.
                if (deleteEventConflict.ConflictTypes.LocalEventType == EventType.Deleted)
                {
                    // The event type argument is evaluated before GetConflictSolution clears
                    // ConflictTypes; reading it after the call would throw.
                    ICompareEvent solution = GetConflictSolution(deleteEventConflict, deleteEventConflict.ConflictTypes.RemoteEventType, SyncDirection.ServerToClient, SyncPathType.RemoteChange);
                    pEvents.Add(solution);
                    pConflicts.Remove(deleteEventConflict);
                }
                else if (deleteEventConflict.ConflictTypes.RemoteEventType == EventType.Deleted)
                {
                    ICompareEvent solution = GetConflictSolution(deleteEventConflict, deleteEventConflict.ConflictTypes.LocalEventType, SyncDirection.ClientToServer, SyncPathType.LocalChange);
                    pEvents.Add(solution);
                    pConflicts.Remove(deleteEventConflict);
                }
                else // Default to client wins
                {
                    // Every branch removes the conflict, so pConflicts is always empty when this
                    // method returns.
                    ICompareEvent solution = GetConflictSolution(deleteEventConflict, deleteEventConflict.ConflictTypes.LocalEventType, SyncDirection.ClientToServer, SyncPathType.LocalChange);
                    pEvents.Add(solution);
                    pConflicts.Remove(deleteEventConflict);
                }
            }
        }

        /// <summary>
        /// Mutates and returns the same instance, so the object added to pEvents is the former
        /// conflict itself. ResolveConflict runs last and nulls ConflictTypes, so callers must read
        /// the conflict types before calling.
        /// </summary>
        private static ICompareEvent GetConflictSolution(ICompareEvent pConflictEvent, EventType pTargetEventType, SyncDirection pTargetSyncDirection, SyncPathType pTargetSyncPathType)
        {
            // Set new properties on the current event
            ICompareEvent eventActual = pConflictEvent;
            eventActual.Event.SetEventType(pTargetEventType);
            eventActual.Event.SetSyncDirection(pTargetSyncDirection);
            eventActual.Event.SetSyncType(pTargetSyncPathType);
            eventActual.Force = true;
            eventActual.ResolveConflict();

            return eventActual;
        }
    }
}
