/*
 * Pairs an action result with a message explaining it.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class ValidationResult
    {
        public ActionResults ActionResult { get; set; }
        public string Message { get; set; }
    }
}
