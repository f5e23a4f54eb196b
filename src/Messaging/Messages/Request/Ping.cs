using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Request
{
    /// <summary>
    ///     Ping
    ///     Used to test the connection between the server and a client.
    /// </summary>
    public class Ping : RequestMessage
    {
        /// <summary>
        /// Carries no payload of its own, only the base message fields.
        /// </summary>
        public Ping()
        {
        }
    }
}
