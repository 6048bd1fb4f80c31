using System;

namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Exception thrown when a connection times out.
    /// </summary>
    public class ConnectionTimeoutException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionTimeoutException"/> class.
        /// </summary>
        public ConnectionTimeoutException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ConnectionTimeoutException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionTimeoutException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public ConnectionTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
