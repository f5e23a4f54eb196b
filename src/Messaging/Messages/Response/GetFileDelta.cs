using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Response
{
    public class GetFileDelta : ResponseMessage
    {
        [DataMember]
        public byte[] Delta { get; set; }
        
        [DataMember]
        public int TotalParts { get; set; }

        /// <summary>
        /// This is the only constructor, so Json.NET uses it. Unlike the base constructor, the
        /// status comes last.
        /// </summary>
        public GetFileDelta(Guid pID, byte[] delta,int totalParts, ResponseCode pStatus)
            : base(pID, pStatus)
        {
            Delta = delta;
            TotalParts = totalParts;
        }
    }
}
