/*
 * Panel message pairing an error text with the exception behind it for one session. Both are
 * stored as given.
 */
using System;

namespace Ixdalin.Security.Sdk.Messages
{
    public class SdkErrorEvent : PanelMessageBase
    {
        public SdkErrorEvent(int sessionId, string message, Exception exception) : base(sessionId)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; set; }

        public Exception Exception { get; set; }
    }
}
