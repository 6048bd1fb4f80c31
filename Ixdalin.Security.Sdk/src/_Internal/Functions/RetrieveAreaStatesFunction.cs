/*
 * Requests the area states; it carries only a transaction ID and is answered with an
 * AreaStatesReply.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveAreaStatesFunction : IFunction<AreaStatesReply>
    {
        public string TransactionId { get; set; }
    }
}
