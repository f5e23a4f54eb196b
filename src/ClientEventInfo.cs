using SyncLib.Database;
using DB.Entity;

namespace SyncLib
{
    /// <Summary>
    /// This class holds the information wich is passed around in the different processes
    /// for example during the deserialisation of the json string.
    /// </Summary>
    public class ClientEventInfo : EventInfo, IClientEventInfo
    {
        //Constructor can be used from old synclogic code, so that it will still compile

        public ClientEventInfo(EventType eventType, NodeType nodeType, string path = "", string roothPath = "")
            : base(eventType, nodeType, path, roothPath)
        {
            //nothing is happening here
        }
        /// <summary>
        /// The parameterless constructor is used for deserialisation. The event type and node type
        /// start as DataUpdated and File until overwritten.
        /// </summary>
        public ClientEventInfo() : base(EventType.DataUpdated, NodeType.File) { }

        //Implementation of IClientEventInfo

        public SyncDirection SyncDirection { get; set; }
        /// <summary>
        /// New events start as waiting local changes unless the caller sets otherwise.
        /// </summary>
        public SyncStatus SyncStatus { get; set; } = SyncStatus.WaitingForSync;
        public SyncPathType SyncType { get; set; } = SyncPathType.LocalChange;
        public bool HighPriority { get; set; }
    }
}
