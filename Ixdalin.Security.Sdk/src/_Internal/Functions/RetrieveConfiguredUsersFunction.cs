/*
 * Request for the panel's configured users; its only data is a transaction id, which the handler
 * copies onto the command it sends.
 */
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
  internal class RetrieveConfiguredUsersFunction : IFunction<ConfiguredUsersReply>
  {
    public string TransactionId { get; set; }
  }
}
