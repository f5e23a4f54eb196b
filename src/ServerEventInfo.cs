using SyncLib.Database;
using DB.Entity;
using System;

namespace SyncLib
{
    /// <Summary>
    /// This class holds the information wich is passed around in the different processes
    /// for example during the deserialisation of the json string.
    /// </Summary>
    public class ServerEventInfo : EventInfo, IServerEventInfo
    {
        //Constructor can be used from old synclogic code, so that it will still compile

        public ServerEventInfo(EventType eventType, NodeType nodeType, string path = "", string roothPath = "")
            : base(eventType, nodeType, path, roothPath)
        {
            //nothing is happening here
        }
        /// <summary>
        /// Parameterless form for deserialisation. Until its values are set, it means a data update
        /// of a file.
        /// </summary>
        public ServerEventInfo() : base(EventType.DataUpdated, NodeType.File) { }

        //Implementation of IServerEventInfo
        public String WorkspaceName { get; set; }
        /// <summary>
        /// A Guid here, while archives look locations up by string id. WorkspaceReplica compares
        /// them with ToString.
        /// </summary>
        public Guid LocationId { get; set; }
    }
}
