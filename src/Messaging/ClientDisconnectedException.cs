using System;

namespace SyncLib.Messaging
{
    public class ClientDisconnectedException : Exception
    {
        private string HostName { get; set; }
        private ClientInfo ClientInfo { get; set; }

        public ClientDisconnectedException(string pMessage) : base(pMessage)
        {

        }

        /// <summary>
        /// Host name and client info are kept private; only the message is visible to callers.
        /// </summary>
        public ClientDisconnectedException(string pHostName, ClientInfo pClientInfo, string pMessage) : base(pMessage)
        {
            HostName = pHostName;
            ClientInfo = pClientInfo;
        }
    }
}
