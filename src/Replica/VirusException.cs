namespace SyncLib.Replica
{
    using System;

    /// <summary>
    /// Carries the scanner's result so a handler can act on it without parsing Message.
    /// </summary>
    public class VirusException : Exception
    {
        /// <summary>
        /// The virus scan result associated with the exception.
        /// </summary>
        public VirusScanResult Result { get; private set; }

        /// <summary>
        /// Create an exception indicating that a virus was detected.
        /// </summary>
        /// <param name="result">The result returned from the virus scanner</param>
        public VirusException(VirusScanResult result)
        {
            // No message is passed, so Message is the framework default text.
            this.Result = result;
        }

        /// <summary>
        /// Create an exception indicating that a virus was detected.
        /// </summary>
        /// <param name="message">The human-readable error message</param>
        /// <param name="result">The result returned from the virus scanner</param>
        public VirusException(string message, VirusScanResult result) : base(message)
        {
            // Message is caller-supplied, and Result is kept separately for handling logic.
            this.Result = result;
        }

        /// <summary>
        /// Create an exception indicating that a virus was detected.
        /// </summary>
        /// <param name="result">The result returned from the virus scanner</param>
        /// <param name="inner">An inner-exception associated with the virus</param>
        public VirusException(VirusScanResult result, Exception inner) : base("", inner)
        {
            // Passes an empty message, so Message is empty rather than the default text the
            // result-only constructor gives.
            this.Result = result;
        }

        /// <summary>
        /// Create an exception indicating that a virus was detected.
        /// </summary>
        /// <param name="message">The human-readable error message</param>
        /// <param name="result">The result returned from the virus scanner</param>
        /// <param name="inner">An inner-exception associated with the virus</param>
        public VirusException(string message, VirusScanResult result, Exception inner) : base(message, inner)
        {
            // Keeps both the cause and the result, so neither is lost when wrapping.
            this.Result = result;
        }
    }
}
