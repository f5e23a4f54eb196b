using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SyncLib.Messaging.Messages.Response
{
    public class FullSyncRequired : ResponseMessage
    {
        [DataMember]
        public bool Required { get; set; }
        
        [DataMember]
        public string Reason { get; set; }

        /// <summary>
        /// Defaults to no full sync required and no reason.
        /// </summary>
        public FullSyncRequired(Guid pID, Enum.ResponseCode pStatus)
            : base(pID, pStatus)
        {
            Required = false;
            Reason = null;
        }

        /// <summary>
        /// Json.NET uses this constructor and matches its parameters to JSON properties by name,
        /// ignoring case.
        /// </summary>
        [JsonConstructor]
        public FullSyncRequired(Guid pID, Enum.ResponseCode pStatus, bool pFullSyncRequired,string pReason) : base(pID, pStatus)
        {
            Required = pFullSyncRequired;
            Reason = pReason;
        }
    }
}
