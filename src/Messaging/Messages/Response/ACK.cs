using System;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Response
{
    /// <summary>
    /// Takes its ID from the caller instead of generating one like requests do.
    /// </summary>
    public class ACK : ResponseMessage
    {
        public ACK(Guid pID, ResponseCode pStatus)
            : base(pID, pStatus)
        {
        }
    }
}
