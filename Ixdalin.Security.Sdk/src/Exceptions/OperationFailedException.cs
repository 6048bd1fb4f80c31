/*
 * Exception that carries an ActionResults value alongside the usual message and inner exception.
 * Each of the three constructors takes that value and stores it.
 */
using System;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Exceptions
{
    public class OperationFailedException : Exception
    {
        public ActionResults ActionResult { get; set; }


        /// <summary>
        /// With no message argument, the base Exception supplies its default message text.
        /// </summary>
        public OperationFailedException(ActionResults actionResult)
        {
            ActionResult = actionResult;
        }
        public OperationFailedException(ActionResults actionResult, string message) : base(message)
        {
            ActionResult = actionResult;
        }

        public OperationFailedException(ActionResults actionResult, string message, Exception inner) : base(message,
            inner)
        {
            ActionResult = actionResult;
        }
    }
}
