/*
 * Response to a sync request carrying a sync ID string, whether the sync is allowed, and a reason.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;
using SyncLib.Utilities;

namespace SyncLib.Messaging.Messages.Response
{
    public class SyncRequest : ResponseMessage
    {
        /// <summary>
        /// This constructor leaves Allowed false and both SyncID and Reason null.
        /// </summary>
        public SyncRequest(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        [JsonConstructor]
        public SyncRequest(Guid pID, ResponseCode pStatus, string pSyncID, bool pSyncAllowed, string pReason) : base(pID, pStatus)
        {
            SyncID = pSyncID;
            Allowed = pSyncAllowed;
            Reason = pReason;
        }

        [DataMember]
        public bool Allowed { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public string SyncID { get; set; }
    }
}
