using SyncLib.Database;
using System;

namespace SyncLib
{
    /// <Summary>
    /// This class holds the information wich is passed aound in the different processes
    /// for example during the deserialisation of the json string.
    /// </Summary>
    public abstract class EventInfo : IEventInfo
    {
        //Constructor can be used from old synclogic code, so that it will still compile
        public EventInfo(EventType eventType, NodeType nodeType, String path = "", string roothPath = "")
        {
            // When the caller leaves them out, Path and RoothPath are empty strings rather than
            // null.
            EventType = eventType;
            NodeType = nodeType;
            Path = path;
            RoothPath = roothPath;
        }

        //Implementation of IEventInfo
        public string Path { get; set; }
        public String RoothPath { get; set; }
        public EventType EventType { get; set; }
        public NodeType NodeType { get; set; }
    }
}
