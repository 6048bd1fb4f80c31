using System;

namespace Ixdalin.Security.Sdk.Interfaces
{
    /// <summary>
    /// Exception thrown when a connection to an Intrusion panel fails
    /// </summary>
    public class ConnectionFailedException : Exception
    {
        /// <summary>
        /// Gets the action result from the panel communication.
        /// </summary>
        /// <value>
        /// The action result.
        /// </value>
        public ActionResults ActionResult { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        /// <param name="actionResult">The action result.</param>
        public ConnectionFailedException(ActionResults actionResult)
        {
            // This constructor uses the base Exception message, so the result code is the only
            // detail this instance carries.
            ActionResult = actionResult;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        /// <param name="actionResult">The action result.</param>
        /// <param name="message">The message that describes the error.</param>
        public ConnectionFailedException(ActionResults actionResult, string message) : base(message)
        {
            // ActionResult is set in every constructor and has a private setter, so it keeps the
            // value given at construction.
            ActionResult = actionResult;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        /// <param name="actionResult">The action result.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public ConnectionFailedException(ActionResults actionResult, string message, Exception inner) : base(message, inner)
        {
            ActionResult = actionResult;
        }
    }
}
