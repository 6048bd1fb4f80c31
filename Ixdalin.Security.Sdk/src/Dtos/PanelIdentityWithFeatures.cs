/*
 * Bundles what is known about a panel after login: its Mode2 version, the panel clock at login,
 * its product id and its feature bits. The constructor sets nothing.
 */
using System;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;
using Ixdalin.FeatureBits;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class PanelIdentityWithFeatures
    {
        public PanelIdentityWithFeatures()
        {
        }

        public IxdalinVersion Mode2Version { get; set; }
        public DateTime PanelTimeAtLogin { get; set; }
        public ProductIds ProductId { get; set; }
        public PanelFeatures PanelFeatures { get; set; }
    }
}
