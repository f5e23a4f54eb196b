using System;

namespace SyncLib.Messaging.Messages.Events.EventArgs
{
    /// <summary>
    /// Holds a single key string and does not derive from System.EventArgs.
    /// </summary>
    public class MessageEventArgs
    {
        private string _strKey;

        public string Key { get { return _strKey; } set { _strKey = value; } }

        public MessageEventArgs(string pKey)
        {
            Key = pKey;
        }
    }
}
