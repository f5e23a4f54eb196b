using System;
using MessageType = SyncLib.Messaging.Enum.MessageType;

namespace SyncLib.Messaging.Messages
{
    /// <summary>
    /// Responses take their ID from the caller. Status and Message are not marked DataMember, but
    /// they still serialize because they are public properties.
    /// </summary>
    public abstract class ResponseMessage : Message
    {
        public Enum.ResponseCode Status { get; set; }
        public string Message { get; set; }

        public ResponseMessage(Guid pID, Enum.ResponseCode pStatus)
            : base(MessageType.Response, pID)
        {
            Status = pStatus;
        }

        public ResponseMessage(Guid pID, Enum.ResponseCode pStatus, string pMessage) : base(MessageType.Response, pID)
        {
            Status = pStatus;
            Message = pMessage;
        }
    }
}
