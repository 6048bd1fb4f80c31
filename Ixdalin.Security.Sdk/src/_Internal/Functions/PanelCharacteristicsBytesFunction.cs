using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <inheritdoc />
    internal class PanelCharacteristicsBytesFunction : IFunction<PanelCharacteristicsBytesReply>
    {
        /// <inheritdoc />
        public ConnectData ConnectData { get; set; }

        /// <inheritdoc />
        public TransportTypes TransportType { get; set; }
    }
}
