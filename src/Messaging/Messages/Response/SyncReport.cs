/*
 * Response to a sync report carrying the number of seconds since the last update as a double. The
 * short constructor leaves this value at zero.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Response
{
    public class SyncReport : ResponseMessage
    {
        public SyncReport(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        [JsonConstructor]
        public SyncReport(Guid pID, ResponseCode pStatus, double pSecondsSinceLastUpdate) : base(pID, pStatus)
        {
            SecondsSinceLastUpdate = pSecondsSinceLastUpdate;
        }

        [DataMember]
        public double SecondsSinceLastUpdate { get; set; }
    }
}
