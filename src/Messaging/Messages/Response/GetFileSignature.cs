using System;
using System.Runtime.Serialization;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Response
{
    public class GetFileSignature : ResponseMessage
    {
        [DataMember]
        public byte[] Signature { get; set; }
        
        [DataMember]
        public int TotalParts { get; set; }

        /// <summary>
        /// Json.NET has no other constructor to use. The status parameter comes last here, unlike
        /// in the base constructor.
        /// </summary>
        public GetFileSignature(Guid pID, byte[] signature,int totalParts, ResponseCode pStatus)
            : base(pID, pStatus)
        {
            Signature = signature;
            TotalParts = totalParts;
        }
    }
}
