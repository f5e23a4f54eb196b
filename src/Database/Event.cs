/*
 * Entity for one queued file or directory change that stores every field as a string, including
 * the enums and the priority flag; typed Get and Set helpers convert with Enum.Parse and ToString.
 * The IEventInfo constructor picks one initializer by testing for client, server and replica info
 * in that order. Each initializer first fills the common event type, node type, path and parent
 * fields. Equality and hashing use node type, event type, path, sync status, direction and
 * priority, but not workspace, location, sync type or parent.
 */
using System;
using DB.Entity;
using System.Runtime.Serialization;
using SyncLib.Utilities;

namespace SyncLib.Database
{
    /// <summary>
    /// Represents a different event kinds of as in the EventType
    /// </summary>
    public class Event : Entity
    {
        /// <summary>
        /// Holds the text of a bool ("True" or "False"); IsHighPriority parses and writes it, so
        /// any other text makes that getter throw.
        /// </summary>
        public string HighPriority { get; set; } = bool.FalseString;
        public string SyncType { get; set; } = ""; // 'Download'|'Upload'|'LocalChange'
        public string SyncStatus { get; set; } = ""; // ['Queued','ToSync','Syncing','Synced','WaitingForSync','Stolen','Ignored']
        public string SyncDirection { get; set; } = ""; // ['Up','Down']
        public string WorkspaceName { get; set; } = "";
        public string LocationId { get; set; } = "";

        public Event() : base() { }

        /// <summary>
        /// A null info matches none of the type checks and leaves every field at its default; an
        /// object implementing several info interfaces is handled only by the first match, client
        /// before server before replica.
        /// </summary>
        public Event(IEventInfo info) : base()
        {
            if (info is IClientEventInfo)
            {
                InitWithClientInfo(info as IClientEventInfo);
                return;
            }
            if (info is IServerEventInfo)
            {
                InitWithServerInfo(info as IServerEventInfo);
                return;
            }
            if (info is IReplicaEventInfo)
            {
                InitWithReplicaInfo(info as IReplicaEventInfo);
                return;
            }
            
            if (info != null)
            {
                InitializeInfo(info);
            }
        }

        private void InitializeInfo(IEventInfo info)
        {
            EventType = info.EventType.ToString();
            NodeType = info.NodeType.ToString();
            Path = info.Path;
            // Parent is derived from the Path assigned just above, so Path must be set first.
            this.Parent = PathHelper.GetParent(Path);
        }

        private void InitWithReplicaInfo(IReplicaEventInfo info)
        {
            InitializeInfo(info);
            SyncType = info.SyncType.ToString();
        }

        private void InitWithClientInfo(IClientEventInfo info)
        {
            InitializeInfo(info);
            SyncStatus = info.SyncStatus.ToString();
            SyncDirection = info.SyncDirection.ToString();
            SyncType = info.SyncType.ToString();
            // Goes through IsHighPriority, which stores the bool in HighPriority as its string
            // form.
            IsHighPriority = info.HighPriority;
        }

        private void InitWithServerInfo(IServerEventInfo info)
        {
            InitializeInfo(info);
            WorkspaceName = info.WorkspaceName;
            // The Guid is stored in its default string form.
            LocationId = info.LocationId.ToString();
        }

        /// <summary>
        /// Path of the the file, relative to the root(specified in the ClientSocket)
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// NodeType of this event, currently 'Directory' or 'File'
        /// </summary>
        public string NodeType { get; set; }

        /// <summary>
        /// EventType during this sync, currently
        /// <code> Created, Changed, Deleted, Renamed </code>
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// Parent folders of this event
        /// </summary>
        public string Parent { get; set; }


        /// <summary>
        /// Kept out of data-contract serialization so that only the HighPriority string travels.
        /// </summary>
        [IgnoreDataMember]
        public bool IsHighPriority { get { return bool.Parse(HighPriority); } set { HighPriority = value.ToString(); } }

        /// <summary>
        /// The GetType comparison means a subclass instance never equals a plain Event; NodeType,
        /// EventType and Path start with no value, so both events need them set before comparing.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // If parameter is null return false.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var eventToVerify = obj as Event;

            return this.NodeType.Equals(eventToVerify.NodeType)
                   && this.EventType.Equals(eventToVerify.EventType)
                   && this.Path.Equals(eventToVerify.Path)
                   && this.SyncStatus.Equals(eventToVerify.SyncStatus)
                   && this.SyncDirection.Equals(eventToVerify.SyncDirection)
                   && this.HighPriority.Equals(eventToVerify.HighPriority);
        }
        /// <summary>
        /// Hashes the same six fields Equals compares, so equal events share a hash; * binds
        /// tighter than ^, so each step is (hash * 23) ^ fieldHash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                hash = hash * 23 ^ NodeType.GetHashCode();
                hash = hash * 23 ^ EventType.GetHashCode();
                hash = hash * 23 ^ Path.GetHashCode();
                hash = hash * 23 ^ SyncStatus.GetHashCode();
                hash = hash * 23 ^ SyncDirection.GetHashCode();
                hash = hash * 23 ^ HighPriority.GetHashCode();
                return hash;
            }
        }

        public NodeType GetNodeType()
        {
            // Enum.Parse here is case-sensitive and throws on an empty or unknown name, so each
            // getter needs its field to hold an enum member name; for example SyncType stays ""
            // until set, and GetSyncType would then throw.
            return (NodeType)Enum.Parse(typeof(NodeType), NodeType);
        }
        public EventType GetEventType()
        {
            return (EventType)Enum.Parse(typeof(EventType), EventType);
        }
        public SyncPathType GetSyncType()
        {
            return (SyncPathType)Enum.Parse(typeof(SyncPathType), SyncType);
        }
        public SyncStatus GetSyncStatus()
        {
            return (SyncStatus)Enum.Parse(typeof(SyncStatus), SyncStatus);
        }

        public SyncDirection GetSyncDirection()
        {
            return (SyncDirection)Enum.Parse(typeof(SyncDirection), SyncDirection);
        }

        /// <summary>
        /// The setters store the enum member name, the exact form the Get methods parse back.
        /// </summary>
        public void SetNodeType(NodeType nodeType)
        {
            NodeType = nodeType.ToString();
        }
        public void SetEventType(EventType eventType)
        {
            EventType = eventType.ToString();
        }
        public void SetSyncType(SyncPathType syncType)
        {
            SyncType = syncType.ToString();
        }
        public void SetSyncStatus(SyncStatus syncStatus)
        {
            SyncStatus = syncStatus.ToString();
        }
        public void SetSyncDirection(SyncDirection syncDirection)
        {
            SyncDirection = syncDirection.ToString();
        }
        private void Validate()
        {
        }
    }
}
