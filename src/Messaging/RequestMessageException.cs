using System;

namespace SyncLib.Messaging
{
    public class RequestMessageException : Exception
    {
        /// <summary>
        /// Stays null unless one of the Guid constructors supplied a value.
        /// </summary>
        public Guid? ID { get; private set; }

        public RequestMessageException(string message) : base(message)
        {
        }

        public RequestMessageException(string message, Exception inner) : base(message, inner)
        {
        }

        public RequestMessageException(string message, Guid iD) : base(message)
        {
            ID = iD;
        }

        public RequestMessageException(string message, Exception inner, Guid iD) : base(message, inner)
        {
            ID = iD;
        }
    }
}
