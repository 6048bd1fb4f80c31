/*
 * Reads one RAP file and passes its bytes three times through a RapConverter built on a
 * Cryptographer: for dealer info, for metadata, and for the SDK connect profile. Handlers go onto
 * the client session's message bus before ConnectAsync, so they also see the events published
 * while connecting. The connect-failed and session-closed handlers complete a shared
 * TaskCompletionSource, and Main only returns once one of them has.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Ixdalin.RemoteAccessProfileConverter;
using Ixdalin.RSC.Certificates;
using Ixdalin.Security.Sdk;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;

namespace ConnectExample
{
    /// <summary>
    /// dotnet run --project examples/ConnectExample -- panel.rap
    /// Reads a RAP, prints its dealer info and metadata, opens a session on its panel over the
    /// network and prints the events it hears.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // The RAP path is the first argument; with no argument, args[0] throws before anything
            // is printed.
            var rap = File.ReadAllBytes(args[0]);
            var converter = new RapConverter(new Cryptographer());

            var dealer = converter.RetrieveDealerInfo(rap);
            Console.WriteLine($"Dealer: {dealer.Name}, {dealer.ContactName}, {dealer.PhoneNumber}, {dealer.Email}, {dealer.Website}, {dealer.Address}");
            var metadata = converter.RetrieveMetadata(rap);
            Console.WriteLine($"Metadata: {metadata}, valid {metadata.StartDate:yyyy-MM-dd} - {metadata.ExpirationDate:yyyy-MM-dd}");
            foreach (var connection in metadata.EnabledConnections)
            {
                Console.WriteLine($"  {connection.Key}: {connection.Value}");
            }

            // The using declaration disposes the session when Main ends, after the wait on ended
            // below.
            using var client = new ClientSession();
            var bus = client.MessageBus;
            // This is completed by whichever of the connect-failed or session-closed handlers runs
            // first. TrySetResult lets a later call pass without throwing. The value is true for a
            // close and false for a failure, but only the completion is awaited.
            var ended = new TaskCompletionSource<bool>();
            bus.GetEvent<ConnectionProgressEvent>().Subscribe(e => Console.WriteLine($"Progress: {e.ConnectionPhase} {e.Progress}% {e.ActionResult}"));
            bus.GetEvent<FeaturesEvent>().Subscribe(e => Console.WriteLine($"Features: protocol {e.Features.AutomationProtocolVersion}, {e.Features.NumberOfAreas} areas, {e.Features.NumberOfPoints} points, {e.Features.NumberOfDoors} doors, {e.Features.NumberOfOutputs} outputs, batch commands: {e.Features.SupportsBatchCommands}"));
            bus.GetEvent<SessionConnectedEvent>().Subscribe(e => Console.WriteLine($"Connected: panel time {e.PanelTimeAtLogin}, protocol {e.AutomationProtocolVersion}"));
            bus.GetEvent<SessionConnectFailedEvent>().Subscribe(e =>
            {
                Console.WriteLine($"Connect failed: {e.ActionResult} {e.Message}");
                ended.TrySetResult(false);
            });
            bus.GetEvent<SessionClosedEvent>().Subscribe(e =>
            {
                Console.WriteLine($"Session closed: {e.SessionClosedReason}");
                ended.TrySetResult(true);
            });

            // Asks the panel to push area and point state changes for this session.
            var requestedEvents = new List<RequestedEvent> { new RequestedEvent { PanelEvent = PanelEvents.AreaAndPointStateChanges } };
            var sessionId = await client.ConnectAsync(converter.ConvertToSdkConnectProfile(rap), TransportTypes.Network, requestedEvents);
            // If a failure or close already completed ended during ConnectAsync, Disconnect is
            // skipped. Either way, the await below lasts until one of those two handlers completes
            // ended.
            if (!ended.Task.IsCompleted)
            {
                client.Disconnect(sessionId);
            }
            await ended.Task;
        }
    }
}
