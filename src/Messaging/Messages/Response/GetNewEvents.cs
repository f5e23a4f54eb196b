/*
 * Response carrying a list of events and a SyncDstamp.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SyncLib.Database;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Response
{
    public class GetNewEvents : ResponseMessage
    {
        public GetNewEvents(Guid pID, ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        [JsonConstructor]
        public GetNewEvents(Guid pID, ResponseCode pStatus, List<Event> pEvents) : base(pID, pStatus)
        {
            // The list is stored as given, so a null argument leaves Events null, and so does the
            // short constructor.
            Events = pEvents;
        }

        [DataMember]
        public List<Event> Events { get; set; }

        /// <summary>
        /// Neither constructor sets this value, and the attribute allows it to be null in JSON.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public DateTime SyncDstamp { get; set; }
    }
}
