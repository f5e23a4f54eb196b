using System;
using SyncLib.Messaging.Enum;

namespace SyncLib
{
    /// <summary>
    /// A failure that is answered to the other side with its response code
    /// </summary>
    public class SyncException : Exception
    {
        public ResponseCode Code { get; private set; }

        public SyncException(ResponseCode code, string message) : base(message)
        {
            Code = code;
        }
    }
}
