/*
 * Panel message sent for a connected session. It records the panel's time at login, its feature
 * set, its firmware version and the automation protocol version. All four values come from the
 * constructor and stay mutable afterward.
 */
using System;
using Ixdalin.Core;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk.Messages
{
    public class SessionConnectedEvent : PanelMessageBase
    {
        public DateTime PanelTimeAtLogin { get; set; }

        public Features Features { get; set; }

        public PanelFirmwareVersion PanelFirmwareVersion { get; set; }

        public IxdalinVersion AutomationProtocolVersion { get; set; }

        /// <summary>
        /// Argument order matches the property order above; the two version arguments have
        /// different types, so the compiler catches a swap between them.
        /// </summary>
        public SessionConnectedEvent(int sessionId, DateTime panelTimeAtLogin, Features features,
            PanelFirmwareVersion panelFirmwareVersion, IxdalinVersion automationProtocolVersion) : base(sessionId)
        {
            PanelTimeAtLogin = panelTimeAtLogin;
            Features = features;
            PanelFirmwareVersion = panelFirmwareVersion;
            AutomationProtocolVersion = automationProtocolVersion;
        }
    }
}
