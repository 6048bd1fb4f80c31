/*
 * Describes a panel user by number, group, PIN, name and per-area authority levels. The authority
 * list starts empty.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class User
    {
        public User ()
        {
            AreaAuthorityLevels = new List<AreaAuthorityLevel> ();
        }

        public int UserNumber { get; set; }
        public int UserGroup { get; set; }
        public string PinCode { get; set; }
        public string Name { get; set; }
        public List<AreaAuthorityLevel> AreaAuthorityLevels { get; set; }

        /// <summary>
        /// Prints only the number and name, so the PinCode never appears in this text.
        /// </summary>
        public override string ToString ()
        {
            return string.Format ( "{0}: {1}, {2}: {3}", "UserNumber", UserNumber, "Name", Name );
        }
    }
}
