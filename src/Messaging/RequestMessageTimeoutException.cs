using System;

namespace SyncLib.Messaging
{
    public class RequestMessageTimeoutException : RequestMessageException
    {
        /// <summary>
        /// The -1 is only an initializer default, because every constructor overwrites it with the
        /// given timeout. The value is in seconds, as the name states.
        /// </summary>
        public double TimeoutInSeconds { get; set; } = -1;

        public RequestMessageTimeoutException(double timeoutInSeconds, string message) : base(message)
        {
            TimeoutInSeconds = timeoutInSeconds;
        }

        public RequestMessageTimeoutException(double timeoutInSeconds, string message, Exception inner) : base(message, inner)
        {
            TimeoutInSeconds = timeoutInSeconds;
        }

        public RequestMessageTimeoutException(double timeoutInSeconds, string message, Guid iD) : base(message,iD)
        {
            TimeoutInSeconds = timeoutInSeconds;
        }

        public RequestMessageTimeoutException(double timeoutInSeconds, string message, Exception inner, Guid iD) : base(message, inner, iD)
        {
            TimeoutInSeconds = timeoutInSeconds;
        }
    }
}
