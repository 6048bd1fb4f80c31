using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk.Messages
{
    /// <summary>
    ///     Event that is raised when an authority level is changed in the panel.
    /// </summary>
    public class AuthorityLevelChangedEvent : PanelMessageBase
    {
        /// <summary>
        ///     The changed AuthorityLevel.
        /// </summary>
        public AuthorityLevel AuthorityLevel { get; }

        /// <summary>
        /// The level is fixed at construction; the property has no setter.
        /// </summary>
        public AuthorityLevelChangedEvent(int sessionId, AuthorityLevel authorityLevel) : base(sessionId)
        {
            AuthorityLevel = authorityLevel;
        }
    }
}
