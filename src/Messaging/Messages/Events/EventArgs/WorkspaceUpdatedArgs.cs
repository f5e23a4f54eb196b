using System;

namespace SyncLib.Messaging.Messages.Events.EventArgs
{
    /// <summary>
    /// Event arguments for a workspace update; the name is also handed to the base constructor.
    /// </summary>
    public class WorkspaceUpdatedArgs : MessageEventArgs
    {
        private string _strWorkspaceName;
        public string WorkspaceName { get { return _strWorkspaceName; } set { _strWorkspaceName = value; } }

        public WorkspaceUpdatedArgs(string pWorkspaceName) : base( pWorkspaceName)
        {
            WorkspaceName = pWorkspaceName;
        }

    }
}
