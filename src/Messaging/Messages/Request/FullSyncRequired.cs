/*
 * Request signalling that a full sync is needed for a workspace within a task.
 */
using Newtonsoft.Json;
using System;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Request
{
    public class FullSyncRequired : RequestMessage
    {
        public FullSyncRequired(Guid pTaskID, string pWorkspaceName)
        {
            TaskID = pTaskID;
            WorkspaceName = pWorkspaceName;
        }

        /// <summary>
        /// The constructor does not set this value, and the JSON attribute allows it to be null in
        /// the payload.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public DateTime LastSyncDstamp { get; set; }

        public string WorkspaceName { get; set; }
    }
}
