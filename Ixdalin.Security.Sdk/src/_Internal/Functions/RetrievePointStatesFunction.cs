/*
 * Declares a function whose reply type is PointStatesReply; its only data is a settable
 * TransactionId.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrievePointStatesFunction : IFunction<PointStatesReply>
    {
        public string TransactionId { get; set; }
    }
}
