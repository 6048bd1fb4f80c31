/*
 * Builds a connect sequence from connect data and the chosen transport type.
 */
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IConnectSequenceFactory {
        IConnectSequence Make(ConnectData connectData, TransportTypes transportType);
    }
}
