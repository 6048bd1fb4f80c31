/*
 * Request for a ConfiguredItemsReply that selects entities by text type and carries a transaction
 * id.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveConfiguredEntitiesFunction : IFunction<ConfiguredItemsReply>
    {
        public EntityTextTypes EntityTextType { get; set; }
        public string TransactionId { get; set; }
    }
}
