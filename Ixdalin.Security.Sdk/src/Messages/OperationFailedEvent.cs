/*
 * Event describing a failed operation: its name, the action result, a debug message and an error
 * message, all fixed at construction through private setters.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class OperationFailedEvent : PanelMessageBase
    {
        public string Operation { get; private set; }
        public ActionResults ActionResult { get; private set; }

        /// <summary>
        ///     Human-readable message. It is only for inclusion in debug logs.
        /// </summary>
        public string Message { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// The operation name precedes the session id here, whereas the other messages take the
        /// session id first.
        /// </summary>
        public OperationFailedEvent(string operation, int sessionId, ActionResults actionResult, string message,
            string errorMessage) : base(sessionId)
        {
            Operation = operation;
            ActionResult = actionResult;
            Message = message;
            ErrorMessage = errorMessage;
        }
    }
}
