/*
 * Request data for the authority level handler: the level whose map is wanted, plus a transaction
 * id for logs.
 */
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;


namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveAuthorityLevelMapFunction : IFunction<AuthorityLevelReply>
    {
        public string TransactionId { get; set; }
        public int LevelNumber { get; set; }
    }
}
