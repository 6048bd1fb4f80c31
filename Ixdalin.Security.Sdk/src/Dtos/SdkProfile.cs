/*
 * Holds the settings for reaching one panel: name, product, address and port, cloud id, token and
 * override URI, a connection passcode and an optional Mode2 user. ToString prints only the name,
 * address and port, leaving the token and passcode out.
 */
using System;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class SdkProfile
    {
        public String PanelName { get; set; }
        public ProductIds ProductId { get; set; }
        public string PanelIpAddress { get; set; }
        public int PanelPort { get; set; }
        public String CloudPanelId { get; set; }
        public String CloudToken { get; set; }
        public String CloudOverrideUri { get; set; }
        public String ConnectionPasscode { get; set; }
        public Mode2ConnectionUsers? Mode2ConnectionUser { get; set; }
        public override string ToString()
        {
            return $"{PanelName}, {PanelIpAddress}:{PanelPort}";
        }
    }
}
