/*
 * Wraps a single PanelFeatures value and adds no behaviour of its own.
 */
using Ixdalin.FeatureBits;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class SupportedFeatures
    {
        public PanelFeatures PanelFeatures { get; set; }
    }
}
