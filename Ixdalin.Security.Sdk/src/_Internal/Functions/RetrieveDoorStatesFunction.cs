/*
 * Request for door states; it carries only a transaction id and declares DoorStatesReply as its
 * reply.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
  internal class RetrieveDoorStatesFunction : IFunction<DoorStatesReply>
  {
    public string TransactionId { get; set; }
  }
}
