/*
 * Runs a connection sequence over a given transport with a user PIN and panel identity, producing
 * panel metadata asynchronously.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IConnectSequence {
        Task<PanelMetadata> Execute(ITransport transport, string userPin, PanelIdentity panelIdentity);
    }
}
