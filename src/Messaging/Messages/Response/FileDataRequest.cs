using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Response
{
    public class FileDataRequest : ResponseMessage
    {
        [DataMember]
        public byte[] Data { get; set; }

        public FileDataRequest(Guid pID, ResponseCode pStatus)
            : base(pID, pStatus)
        {

        }

        /// <summary>
        /// With two public constructors, this attribute tells Json.NET which one to use when
        /// rebuilding the type.
        /// </summary>
        [JsonConstructor]
        public FileDataRequest(Guid pID, ResponseCode pStatus, byte[] pData)
            : base(pID, pStatus)
        {
            Data = pData;
        }
    }
}
