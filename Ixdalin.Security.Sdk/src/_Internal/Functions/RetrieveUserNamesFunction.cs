/*
 * Holds the input for a request whose reply type is UserNamesReply: a transaction id, the
 * configured user numbers, a cached entity text list and a CrcsSupported flag.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveUserNamesFunction: IFunction<UserNamesReply>
    {
        public string TransactionId { get; set; }
        public List<int> ConfiguredUserNumbers { get; set; }
        public List<EntityText> CachedEntityTextList { get; set; } 
        public bool CrcsSupported { get; set; }
        
    }
}
