/*
 * Carries one filesystem change as plain data: a relative path, an optional full path and its
 * event type. Unless the five-argument constructor sets them, the sync direction defaults to a
 * local change and the node type to a file, and FullPath stays null with the two-argument
 * constructor.
 */
using SyncLib.Database;

namespace SyncLib.Replica
{
    public class ReplicaEvent : IReplicaEvent
    {
        public string Path { get; set; }
        public string FullPath { get; set; }
        public ReplicaEventType EventType { get; set; }
        public SyncPathType SyncPathType { get; set; } = SyncPathType.LocalChange;
        public NodeType NodeType { get; set; } = NodeType.File;

        public ReplicaEvent(string pPath, ReplicaEventType pType)
        {
            Path = pPath;
            EventType = pType;
        }
        
        public ReplicaEvent(string pPath, string pFullPath, ReplicaEventType pType) : this(pPath, pType)
        {
            
            FullPath = pFullPath;
        }

        public ReplicaEvent(string pPath, string pFullPath, ReplicaEventType pType, SyncPathType pPathtype, NodeType pNodeType) : this(pPath, pFullPath, pType)
        {
            NodeType = pNodeType;
            SyncPathType = pPathtype;
        }
    }
}
