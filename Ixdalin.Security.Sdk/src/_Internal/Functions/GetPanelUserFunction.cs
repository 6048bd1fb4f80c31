/*
 * Carries a transaction id and a user number for a request whose result is a RequestUserReply.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class GetPanelUserFunction : IFunction<RequestUserReply>
    {
        public string TransactionId { get; set; }
        public int UserNumber { get; set; }
    }
}
