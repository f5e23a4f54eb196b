using SyncLib.Messaging.Messages;

namespace SyncLib.Messaging.Messages.Events.Event
{
    /// <summary>
    /// The class name must match a MessageName value, because Name parses GetType().Name.
    /// </summary>
    public class WorkspaceUpdated : EventMessage
    {
        public string WorkspaceName { get; set; }
        public string pPath { get; set; }
        public string LocationID { get; set; }

        public WorkspaceUpdated(string pWorkspaceName, string pPath, string pLocationID)
        {
            WorkspaceName = pWorkspaceName;
            // The this qualifier is needed here because the property and the parameter share the
            // name pPath.
            this.pPath = pPath;
            LocationID = pLocationID;
        }
    }
}
