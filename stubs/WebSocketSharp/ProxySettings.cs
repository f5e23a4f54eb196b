// Stand-in for the proxy types of the websocket-sharp fork the code was written against;
// SSLTcpClient applies an HTTP proxy through ClientWebSocket's Options.Proxy.
namespace WebSocketSharp
{
    public enum ProxyMethods
    {
        None = 0,
        SOCKS4 = 1,
        SOCKS5 = 2,
        HTTP = 3,
        TELNET = 4,
        LOCAL = 5
    }

    public enum ProxyAuthMethod
    {
        None = 0,
        Basic = 1,
        Ntlm = 2,
        Unknown = 3,
        Err = 4
    }

    public class ProxySettings
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public ProxyMethods Method { get; set; }

        public ProxyAuthMethod AuthMethod { get; set; }
    }
}
