/*
 * Result of a completed connection: the panel time at login and the panel features, set only
 * through the constructor because both setters are private.
 */
using System;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class SessionConnectedDto
    {
        public DateTime PanelTimeAtLogin { get; private set; }
        public Features Features { get; private set; }

        public SessionConnectedDto(DateTime panelTimeAtLogin, Features features)
        {
            PanelTimeAtLogin = panelTimeAtLogin;
            Features = features;
        }
    }
}
