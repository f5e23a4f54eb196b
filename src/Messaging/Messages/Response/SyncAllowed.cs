/*
 * Response saying whether a sync may proceed, together with a reason string. The short constructor
 * leaves Allowed false and Reason null.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace SyncLib.Messaging.Messages.Response
{
    public class SyncAllowed : ResponseMessage
    {
        public SyncAllowed(Guid pID, Enum.ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        [JsonConstructor]
        public SyncAllowed(Guid pID, Enum.ResponseCode pStatus, bool pSyncAllowed, string pReason) : base(pID, pStatus)
        {
            Allowed = pSyncAllowed;
            Reason = pReason;
        }

        [DataMember]
        public bool Allowed { get; set; }

        [DataMember]
        public string Reason { get; set; }
    }
}
