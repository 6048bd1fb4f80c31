/*
 * Collects the features, identity and connection info known about one panel in a single object.
 */
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class PanelMetadata
    {
        public Features Features { get; set; }

        public PanelIdentity PanelIdentity { get; set; }

        public ConnectedInfo ConnectedInfo { get; set; }
    }
}
