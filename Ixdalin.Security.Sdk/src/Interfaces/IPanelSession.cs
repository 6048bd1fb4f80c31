/*
 * Declares the internal contract for one panel session: opening the transport, connecting with the
 * events the caller asked for, reaching the panel characteristics service, shutting services down
 * or ending the session, and a read-only limit on outstanding panel requests.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.FeatureBits;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk.Dtos;

namespace Ixdalin.Security.Sdk.Interfaces {
    internal interface IPanelSession {
        Task<SessionConnected> ConnectAsync(List<RequestedEvent> requestedEvents, CancellationToken cancellationToken);
        void ShutdownServices();
        void TerminateSession();
        Task<ActionResults> ConnectTransportAsync();
        Task<IPanelCharacteristicsService> GetPanelCharacteristicsServiceAsync();
        int OutstandingPanelRequestThreshold { get; }
    }
}
