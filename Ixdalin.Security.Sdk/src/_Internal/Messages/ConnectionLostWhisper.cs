/*
 * Session message that also carries a reason text, an action result and an exception, all set in
 * the constructor. Only Reason can be changed afterwards.
 */
using System;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk._Internal.Messages
{
    internal class ConnectionLostWhisper : PanelMessageBase
    {
        public ConnectionLostWhisper(int sessionId, string reason, ActionResults actionResult, Exception exception)
            : base(sessionId)
        {
            Reason = reason;
            ActionResult = actionResult;
            Exception = exception;
        }

        public string Reason { get; set; }
        public ActionResults ActionResult { get; }
        public Exception Exception { get; }
    }
}
