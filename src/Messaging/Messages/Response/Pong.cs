using System;

namespace SyncLib.Messaging.Messages.Response
{
    /// <summary>
    ///     Pong
    ///     Used to test the connection between the server and a client.
    /// </summary>
    public class Pong : ResponseMessage
    {
        /// <summary>
        /// Carries only the ID and status held by the base message.
        /// </summary>
        public Pong(Guid pID, Enum.ResponseCode pStatus) : base(pID, pStatus)
        {
        }
    }
}
