/*
 * Carries the inputs of a connect sequence (connection data, transport type, user PIN and
 * features) and yields ConnectedInfo when handled. ToString gives the form the handler writes to
 * its log.
 */
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Functions.ConnectSequenceFunctions
{
    internal class ConnectSequenceFunction : IFunction<ConnectedInfo>
    {
        public ConnectData ConnectData { get; set; }
        public TransportTypes TransportType { get; set; }
        public string UserPin { get; set; }
        public Features Features { get; set; }

        #region overrides of Object

        public override string ToString()
        {
            // A null or empty UserPin is printed as it is, and any other value is replaced by
            // "****" so a set PIN never appears in log text.
            return string.Format("ConnectData: {0}, TransportType: {1}, UserPin: {2}", ConnectData, TransportType, string.IsNullOrEmpty(UserPin) ? UserPin : "****");
        }

        #endregion
    }
}
