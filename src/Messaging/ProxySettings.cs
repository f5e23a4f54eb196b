/*
 * Extends the WebSocketSharp proxy settings with enumerations of its own, which the full
 * constructor converts to the library's types.
 */
namespace SyncLib.Messaging
{
    public class ProxySettings : WebSocketSharp.ProxySettings
    {
        #region Public Enumeration Methods
        public enum ProxyAuthMethod
        {
            None = 0,
            Basic = 1,
            Ntlm = 2,
            Unknown = 3,
            Err = 4
        }
        public enum ProxyMethods
        {
            None = 0,
            SOCKS4 = 1,
            SOCKS5 = 2,
            HTTP = 3,
            TELNET = 4,
            LOCAL = 5
        }
        #endregion
        #region Public Constructor Methods
        /// <summary>
        /// Leaves every property at the base class defaults.
        /// </summary>
        public ProxySettings() : base()
        {

        }
        public ProxySettings(string pProxyHost, int pProxyPort, string pProxyUser, string pProxyPass, ProxyMethods pProxyMethod, ProxyAuthMethod pProxyAuthMethod ) : base()
        {
            Host = pProxyHost;
            Port = pProxyPort;
            User = pProxyUser;
            Password = pProxyPass;
            // These casts map by numeric value, so each enum member above must have the same
            // number as its counterpart in WebSocketSharp.
            Method = (WebSocketSharp.ProxyMethods)pProxyMethod;
            AuthMethod = (WebSocketSharp.ProxyAuthMethod)pProxyAuthMethod;

        }
        #endregion
    }
}
