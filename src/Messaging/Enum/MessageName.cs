/*
 * Message names with fixed numbers, so reordering members does not change their values. Many of
 * the names match IReplica and IFileSystemActions methods one to one, such as GetNode, AddFile,
 * UpdateNode, GetFileSignature and GetFileDelta. Others cover the session itself, such as Auth,
 * Ping, Pong and Logout, and event flow, such as Subscribe, Event and EventHandled.
 */
using System.Runtime.Serialization;

namespace SyncLib.Messaging.Enum
{
    public enum MessageName
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is not a valid message name.
        /// </summary>
        [EnumMember]
        ACK = 1,

        [EnumMember]
        Auth = 2,

        [EnumMember]
        Ping = 3,

        [EnumMember]
        Pong = 4,

        [EnumMember]
        WorkspaceUpdated = 5,

        [EnumMember]
        LogStatus = 6,

        [EnumMember]
        Ident = 7,

        [EnumMember]
        Logout = 8,

        [EnumMember]
        GetNode = 9,

        /// <summary>
        /// The values skip from 9 to 16 here and leave 10 to 15 unused, so a new member needs an
        /// explicit value that does not collide with an existing one.
        /// </summary>
        [EnumMember]
        GetNewEvents = 16,

        [EnumMember]
        Delete = 17,

        [EnumMember]
        EventHandled = 18,

        [EnumMember]
        AddFile = 19,

        [EnumMember]
        AddDirectory = 20,

        [EnumMember]
        GetNodes = 21,

        [EnumMember]
        GetFiles = 22,

        [EnumMember]
        GetDirectories = 23,

        [EnumMember]
        UpdateNode = 24,

        [EnumMember]
        GetDirectoryNode = 25,

        /// <summary>
        /// Another skip, from 25 to 32.
        /// </summary>
        [EnumMember]
        GetFileNode = 32,
        [EnumMember]
        Info = 33,
        [EnumMember]
        UpdateArchive = 34,

        [EnumMember]
        StartProxyTask = 35,

        [EnumMember]
        Subscribe = 36,
        [EnumMember]
        Event = 37,

        [EnumMember]
        ReplicaChanged = 38,


        [EnumMember]
        FileDataRequest = 39,

        [EnumMember]
        SyncRequest = 40,
        [EnumMember]
        NodeExists = 41,

        /// <summary>
        /// Another skip, from 41 to 48.
        /// </summary>
        [EnumMember]
        SyncAllowed = 48,
        [EnumMember]
        FullSyncRequired = 49,
        [EnumMember]
        ClearEvents = 50,
        [EnumMember]
        StopProxyTask = 51,
        [EnumMember]
        WatchReplica = 52,

        [EnumMember]
        SyncReport = 53,
        [EnumMember]
        UpdateFile = 54,
        [EnumMember]
        GetFileSignature=55,
        [EnumMember]
        GetFileDelta=56,
        [EnumMember]
        GetFileDeltaUnsigned=57,

        /// <summary>
        /// Another skip, from 57 to 64; UpdateFileRsyncWithDelta follows at 65.
        /// </summary>
        [EnumMember]
        UpdateFileRsync = 64,

        [EnumMember]
        UpdateFileRsyncWithDelta = 65,


    }
}
