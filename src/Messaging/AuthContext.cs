/*
 * Holds one client's account-name-to-token map plus an auth type, which is Client unless given.
 * Add inserts or overwrites, Remove deletes an entry and then raises authContextRemoved with the
 * client, and GetAccounts copies the names out.
 */
namespace SyncLib.Messaging
{
    using System.Collections.Generic;

    public class AuthContext
    {
        #region Delegates

        public delegate void AuthContextRemoved(ISyncClient client);

        #endregion

        /// <summary>
        /// Keyed by account name with the default string comparer, so names match case-sensitively
        /// and each name keeps one token.
        /// </summary>
        private readonly Dictionary<string, string> _dicAuthInfo = new Dictionary<string, string>();
        private ISyncClient _objClient;

        public AuthContext(ISyncClient pClient)
        {
            this._objClient = pClient;
            this.Type = AuthType.Client;
        }

        public AuthContext(ISyncClient pClient, AuthType pAuthType)
        {
            this._objClient = pClient;
            this.Type = pAuthType;
        }

        public AuthType Type { get; set; }

        public event AuthContextRemoved authContextRemoved;

        /// <summary>
        /// A second Add for the same name replaces the token instead of throwing as Dictionary.Add
        /// would.
        /// </summary>
        public void Add(string pAccountName, string pToken)
        {
            if (!this._dicAuthInfo.ContainsKey(pAccountName))
            {
                this._dicAuthInfo.Add(pAccountName, pToken);
            }
            else
            {
                this._dicAuthInfo[pAccountName] = pToken;
            }
        }

        public void Remove(string pAccountName)
        {
            if (this._dicAuthInfo.ContainsKey(pAccountName))
            {
                this._dicAuthInfo.Remove(pAccountName);
                // Raised only when an entry was actually removed, and handlers get the client, not
                // the account name that went.
                if (this.authContextRemoved != null)
                    this.authContextRemoved(this._objClient);
            }
        }

        public List<string> GetAccounts()
        {
            // A fresh list is returned, empty when no accounts exist, so callers can change it
            // without touching the map.
            List<string> ret = new List<string>();
            if (this._dicAuthInfo.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in this._dicAuthInfo)
                {
                    ret.Add(item.Key);
                }
            }
            return ret;
        }
    }
}
