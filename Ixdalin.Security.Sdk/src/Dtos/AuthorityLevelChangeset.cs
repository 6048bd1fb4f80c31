/*
 * Groups the differences between two sets of authority levels: removed level numbers, newly added
 * levels and changed levels. The constructor starts all three lists empty, though the public
 * setters allow replacing them.
 */
using System.Collections.Generic;

namespace Ixdalin.Security.Sdk.Dtos
{
    internal class AuthorityLevelChangeset
    {
        public AuthorityLevelChangeset()
        {
            RemovedAuthorityLevelNumbers = new List<int>();
            NewAuthorityLevels = new List<AuthorityLevel>();
            ChangedAuthorityLevels = new List<AuthorityLevel>();
        }

        public List<int> RemovedAuthorityLevelNumbers { get; set; }
        public List<AuthorityLevel> NewAuthorityLevels { get; set; }
        public List<AuthorityLevel> ChangedAuthorityLevels { get; set; }
    }
}
