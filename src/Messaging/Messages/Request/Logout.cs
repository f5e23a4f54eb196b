/*
 * Logout request that carries only the name of the account being logged out.
 */
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Request
{
    public class Logout : RequestMessage
    {
        public Logout(string pAccountName)
        {
            AccountName = pAccountName;
        }

        public string AccountName { get; set; }
    }
}
