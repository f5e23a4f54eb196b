/*
 * Authentication request that carries an account name, a token and an auth type.
 */
using Newtonsoft.Json;
using SyncLib.Messaging.Enum;

namespace SyncLib.Messaging.Messages.Request
{
    public class Auth : RequestMessage
    {
        /// <summary>
        /// Leaves the account name, token and auth type all at their defaults.
        /// </summary>
        public Auth()
        {
        }

        /// <summary>
        /// Sets the auth type to AuthType.Client when the caller does not give one.
        /// </summary>
        public Auth(string pAccountName, string pToken)
        {
            AccountName = pAccountName;
            Token = pToken;
            AuthType = AuthType.Client;
        }

        public Auth(string pAccountName, string pToken, AuthType pAuthType)
        {
            AccountName = pAccountName;
            Token = pToken;
            AuthType = pAuthType;
        }

        public string AccountName { get; set; }

        public string Token { get; set; }

        public AuthType AuthType { get; set; }
    }
}
