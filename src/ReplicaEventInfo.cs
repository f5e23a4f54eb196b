using SyncLib.Database;
using System;

namespace SyncLib
{
    /// <Summary>
    /// This class holds the information wich is passed aound in the different processes
    /// for example during the deserialisation of the json string.
    /// </Summary>
    public class ReplicaEventInfo : EventInfo, IReplicaEventInfo
    {
        public ReplicaEventInfo(EventType eventType, NodeType nodeType, String path = "", string roothPath = "")
            : base(eventType, nodeType, path, roothPath)
        {
            //nothing is happening here
        }
        /// <summary>
        /// Parameterless form for deserialisation. Until its values are set, it means a data update
        /// of a file.
        /// </summary>
        public ReplicaEventInfo() : base(EventType.DataUpdated, NodeType.File) { }

        /// <summary>
        /// Not set by either constructor, so it stays at the enum default until assigned.
        /// </summary>
        public SyncPathType SyncType { get; set; }

    }
}
