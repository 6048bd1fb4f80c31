/*
 * Request for the configured camera list, carrying only a transaction id that is copied onto the
 * command.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;


namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveCameraStatesFunction : IFunction<CameraStatesReply>
    {
        public string TransactionId { get; set; }
    }
}
