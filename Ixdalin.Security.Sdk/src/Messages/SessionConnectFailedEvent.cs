/*
 * Panel message reporting a failed connection attempt. It holds the ActionResults outcome, a text
 * message and the exception, if any, all set through the constructor in that order.
 */
using System;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    public class SessionConnectFailedEvent : PanelMessageBase
    {
        public ActionResults ActionResult { get; set; }

        public string Message { get; set; }

        public Exception Exception { get; set; }

        public SessionConnectFailedEvent(int sessionId, ActionResults actionResult, string message, Exception exception)
            : base(sessionId)
        {
            ActionResult = actionResult;
            Message = message;
            Exception = exception;
        }
    }
}
