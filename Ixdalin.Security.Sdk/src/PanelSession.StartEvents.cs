/*
 * Starts a panel session's background work and holds two of the routines it runs. StartEventsAsync
 * launches a one-time points-in-area check, then a polling loop for each requested event kind it
 * handles, then registers the subscriptions and starts the periodic panel-time request. Each
 * launch is awaited only until its delegate hands back its task, so the loops keep running after
 * the method returns. FetchChangedPointsInArea and FetchChangedCameraAddresses both call a
 * function handler and report a failed reply on the message bus. On success they pass the result
 * on, or compare it with session state and publish the changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Autofac;
using Ixdalin.FeatureBits;
using Ixdalin.FeatureBits.Dtos;
using Ixdalin.Security.Sdk._Internal;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Enumerations;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;

namespace Ixdalin.Security.Sdk
{
    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        /// Starts the change monitor first, then one monitor for each requested event type, then
        /// subscribes at the panel to the requested events, and finally the keep-alive. A failure
        /// while starting any of them is logged and rethrown, and monitors already started keep
        /// running.
        /// </summary>
        internal async Task StartEventsAsync(List<RequestedEvent> requestedEvents)
        {
            try
            {
                // Each request is logged as event[interval] [metadata seconds], joined by commas,
                // for example "DoorStateChanges[5] [30]". A null list throws here, and the catch
                // below logs and rethrows it.
                Log.Info($"<{_sessionId}> - StartEvents: {string.Join(",", requestedEvents.Select(x => x.PanelEvent+"["+x.IntervalInSeconds + "] ["+ x.MetadataRetrievalSeconds+"]"))}");
                // StartNew with an async delegate yields a task of a task. Awaiting it waits only
                // until FetchChangedPointsInArea reaches its first await, so the monitors below
                // start while the fetch is still running.
                await Task.Factory.StartNew(FetchChangedPointsInArea,
                    _cancellationToken).ConfigureAwait(false);
                foreach (var request in requestedEvents)
                {
                    Log.Info($"<{_sessionId}> - Start Polling for {request.PanelEvent}");
                    // Event kinds not matched by a case start no monitor here, but they are still
                    // passed to SetSubscriptionsAsync.
                    switch (request.PanelEvent)
                    {
                        case PanelEvents.AreaAndPointStateChanges:

                            Log.Info($"<{_sessionId}> - Starting MonitorPointStates");
                            // The point and area monitors share IntervalInSeconds, so a value of 5
                            // gives both a 5-second period. The lambda captures the foreach
                            // variable, which C# makes fresh on each pass, so each monitor keeps
                            // its own request.
                            await Task.Factory.StartNew(() => MonitorPointStatesAsync(TimeSpan.FromSeconds(request.IntervalInSeconds)),
                                _cancellationToken).ConfigureAwait(false);
                            await Task.Factory.StartNew(() => MonitorAreaStatesAsync(TimeSpan.FromSeconds(request.IntervalInSeconds), CalculateMetadataRetrievalFactor(request)),
                                _cancellationToken).ConfigureAwait(false);
                            break;
                        case PanelEvents.CameraStateChanges:
                            // For cameras, and likewise for doors and outputs below, a
                            // MetadataRetrievalSeconds of 0 starts no monitor. Any other value
                            // becomes the polling period in seconds.
                            if(request.MetadataRetrievalSeconds == 0) break;
                            await Task.Factory.StartNew(() => MonitorCamerasAsync(TimeSpan.FromSeconds(request.MetadataRetrievalSeconds)),
                                _cancellationToken).ConfigureAwait(false);
                            break;
                        case PanelEvents.DoorStateChanges:
                            if (request.MetadataRetrievalSeconds == 0) break;
                            await Task.Factory.StartNew(() => MonitorDoors(TimeSpan.FromSeconds(request.MetadataRetrievalSeconds)),
                                _cancellationToken).ConfigureAwait(false);
                            break;
                        case PanelEvents.OutputStateChanges:
                            if (request.MetadataRetrievalSeconds == 0) break;
                            await Task.Factory.StartNew(() => MonitorOutputStatesAsync(TimeSpan.FromSeconds(request.MetadataRetrievalSeconds)),
                                _cancellationToken).ConfigureAwait(false);
                            break;
                        case PanelEvents.PanelStateChanges:
                            // Panel state polling uses IntervalInSeconds and has no zero check.
                            await Task.Factory.StartNew(() => MonitorPanelStates(TimeSpan.FromSeconds(request.IntervalInSeconds)),
                                _cancellationToken).ConfigureAwait(false);
                            break;
                    }

                }
                
                // Subscriptions are set only after every monitor has been launched. An exception
                // during an earlier launch skips this step and the keep-alive.
                await SetSubscriptionsAsync(requestedEvents).ConfigureAwait(false);
                Log.Info($"<{_sessionId}> - Starting Keep alive");
                // The heartbeat interval is read in milliseconds, so 30000 gives a 30-second
                // keep-alive period.
                await Task.Factory.StartNew(() => ScheduleGetPanelTime(TimeSpan.FromMilliseconds(SessionInfo.HeartbeatIntervalMilliseconds)),
                        _cancellationToken).ConfigureAwait(false);
                Log.Info($"<{_sessionId}> - StartEvents completed");
            }
            catch (Exception ex)
            {
                Log.Error("StartEventsAsync", ex);
                // A bare throw hands the caller the original exception with its stack trace
                // intact.
                throw;
            }
        }


        /// <summary>
        /// Each call asks the factory for a new service and overwrites the field, so the field
        /// holds the one made most recently. The catch rethrows unchanged, so factory failures
        /// reach the caller as they are.
        /// </summary>
        public async Task<IPanelCharacteristicsService> GetPanelCharacteristicsServiceAsync()
        {
            try
            {
                _panelCharacteristicsService = await _panelCharacteristicsServiceFactory.Make();
                return _panelCharacteristicsService;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends all configured point and area numbers from the tracker in a single function call.
        /// </summary>
        private async Task FetchChangedPointsInArea()
        {
            var function = new PointsInAreaFunction()
            {
                ConfiguredPointNumbers = _tracker.GetConfiguredPointNumbers(),
                ConfiguredAreaNumbers = _tracker.GetConfiguredAreaNumbers()
            };

            var pointHandler = _functionHandlerFactory.CreateNewPointsInAreaFunctionHandler();
            var reply = await pointHandler.HandleAsync(function).ConfigureAwait(false);
            // A null ActionResult also differs from Success, so it enters this branch. There the
            // nullable result chooses between the two error events, and no PointAreaList item is
            // processed.
            if (reply.Command.ActionResult != ActionResults.Success)
            {
                if (reply.Command.ActionResult != null)
                    _messageBus.Publish(new OperationFailedEvent("FetchChangedPointsInArea", _sessionId,
                        reply.Command.ActionResult.Value, reply.Command.CommandDescription, ""));
                else
                {
                    _messageBus.Publish(new SdkErrorEvent(_sessionId, "No ActionResult set",
                        new Exception("ActionResult is null")));
                }
            }
            else
            {
                Log.Info($"<{_sessionId}> - Checking for points in area changes");

                // Areas are handled concurrently, so OnAreaForPointDetermined must tolerate parallel
                // calls on shared session state. Nothing here sets the order in which areas are
                // processed.
                Parallel.ForEach(reply.PointAreaList, OnAreaForPointDetermined);
            }
        }

        /// <summary>
        /// Queries the panel once per configured camera, one at a time, reusing a single handler. A
        /// failed reply publishes an event, and the loop moves on to the next camera.
        /// </summary>
        private async Task FetchChangedCameraAddresses()
        {
            var handler = _functionHandlerFactory.CreateNewCameraAddressFunctionHandler();
            foreach (var configuredCamera in _tracker.GetConfiguredCameraNumbers())
            {
                var function = new CameraAddressFunction { CameraNumber = configuredCamera, PanelHostAddress = PanelHostAddress };

                var cameraAddressReply = await handler.HandleAsync(function).ConfigureAwait(false);
                if (cameraAddressReply.Command.ActionResult != ActionResults.Success)
                {
                    if (cameraAddressReply.Command.ActionResult != null)
                        _messageBus.Publish(new OperationFailedEvent("FetchChangedCameraAddresses", _sessionId,
                            cameraAddressReply.Command.ActionResult.Value, cameraAddressReply.Command.CommandDescription, ""));
                    else
                    {
                        _messageBus.Publish(new SdkErrorEvent(_sessionId, "No ActionResult set",
                            new Exception("ActionResult is null")));
                    }
                }
                else
                {
                    // SingleOrDefault throws if two stored entries share a number, and returns
                    // null when the camera has no entry yet.
                    var storedCameraAddress = SessionInfo.ProfileMetadata.CameraAddressList.SingleOrDefault(x => x.Number == configuredCamera);

                    // A new camera or a changed URI raises the event. For example, with camera 3
                    // stored at URI A and a reply of B, the event is published and the stored URI
                    // becomes B. A later poll that returns B again raises nothing.
                    if (storedCameraAddress == null || storedCameraAddress.CameraUri != cameraAddressReply.CameraUri)
                    {
                        Log.Info($"<{_sessionId}> - Camera address for {configuredCamera} changed to {cameraAddressReply.CameraUri}");

                        // The event is published before the stored list is added to or updated.
                        _messageBus.Publish(new CameraAddressChangedEvent(_sessionId, configuredCamera, cameraAddressReply.CameraUri));
                        
                        if (storedCameraAddress == null)
                        {
                            // Both the add and the URI update take Locker before changing the
                            // shared profile metadata.
                            lock(Locker)
                                SessionInfo.ProfileMetadata.CameraAddressList.Add(new CameraAddress()
                                {
                                    Number = configuredCamera,
                                    CameraUri = cameraAddressReply.CameraUri
                                });
                            Log.Info($"<{_sessionId}> - Added camera {configuredCamera} with address {cameraAddressReply.CameraUri}");
                        }
                        else
                        {
                            lock (Locker)
                                storedCameraAddress.CameraUri = cameraAddressReply.CameraUri;

                            Log.Info($"<{_sessionId}> - Updated camera {configuredCamera} address  to {cameraAddressReply.CameraUri}");
                        }
                    }
                }
            }
        }
    }
}
