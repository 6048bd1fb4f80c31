/*
 * Panel identity and busy state read from the WhatAreYou bytes: product, intrusion protocol
 * version, and which connection kinds are busy.
 */
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;

namespace Ixdalin.FeatureBits.Dtos
{
    public class PanelInfo
    {
        public ProductIds ProductId { get; set; }
        public IxdalinVersion IntrusionProtocolVersion { get; set; }
        public bool BusyWithRps { get; set; }
        public bool BusyWithAutomation { get; set; }
        public bool BusyWithApplication { get; set; }
    }
}
