/*
 * Carries what a successful session login reports: the panel time, the features, the firmware
 * version and the automation protocol version.
 */
using System;
using Ixdalin.Core;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class SessionConnected
    {
        public DateTime PanelTimeAtLogin { get; internal set; }
        public Features Features { get; internal set; }
        public PanelFirmwareVersion PanelFirmwareVersion { get; set; }
        public IxdalinVersion AutomationProtocolVersion { get; set; }
    }
}
