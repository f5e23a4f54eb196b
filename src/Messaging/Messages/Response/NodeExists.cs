/*
 * Response answering whether a node exists. The short constructor leaves Exist false, which is the
 * bool default.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace SyncLib.Messaging.Messages.Response
{
    public class NodeExists : ResponseMessage
    {
        public NodeExists(Guid pID, Enum.ResponseCode pStatus) : base(pID, pStatus)
        {
        }

        [JsonConstructor]
        public NodeExists(Guid pID, Enum.ResponseCode pStatus, bool pExist) : base(pID, pStatus)
        {
            Exist = pExist;
        }

        [DataMember]
        public bool Exist { get; set; }
    }
}
