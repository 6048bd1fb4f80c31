/*
 * Identifies a panel by product id and network host, with a map from each panel protocol to its
 * reported version. The map starts empty, so looking up a protocol that was never added through
 * the indexer throws.
 */
using System.Collections.Generic;
using Ixdalin.Core;
using Ixdalin.Core.Enumerations;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk.Dtos
{
    public class PanelIdentity
    {
        public PanelIdentity()
        {
            ProtocolVersions = new Dictionary<PanelProtocols, IxdalinVersion>();
        }

        public Dictionary<PanelProtocols, IxdalinVersion> ProtocolVersions { get; set; }

        public string PanelNetworkHost { get; set; }

        public ProductIds ProductId { get; set; }
    }
}
