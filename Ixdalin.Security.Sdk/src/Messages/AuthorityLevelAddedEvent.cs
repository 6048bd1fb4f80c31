using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    /// <summary>
    ///     Event that is raised when an authority level is added to the panel.
    /// </summary>
    public class AuthorityLevelAddedEvent : PanelMessageBase
    {
        /// <summary>
        ///     The new AuthorityLevel.
        /// </summary>
        public AuthorityLevel AuthorityLevel { get; }

        /// <summary>
        /// The level is fixed at construction; the property has no setter.
        /// </summary>
        public AuthorityLevelAddedEvent(int sessionId, AuthorityLevel authorityLevel) : base(sessionId)
        {
            AuthorityLevel = authorityLevel;
        }
    }
}
