/*
 * Runs the session's background polling loops for point states, cameras and panel time, and one
 * unbypass operation. Each loop runs until the session cancellation token is set, waits one
 * polling interval between passes, and logs errors and keeps going rather than ending. Results
 * leave through the message bus as events, while the panel time is also kept in _currentPanelTime.
 * The camera path is MonitorCamerasAsync, then CheckCameraMetadata, which refreshes the camera
 * list through UpdateCamerasAsync and the tracker before it refreshes camera text and addresses.
 */
namespace Ixdalin.Security.Sdk
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Autofac;
    using Ixdalin.Cryptography.Interfaces;
    using Ixdalin.FeatureBits;
    using Ixdalin.Security.Sdk._Internal;
    using Ixdalin.Security.Sdk._Internal.Commands.Replies;
    using Ixdalin.Security.Sdk._Internal.Functions;
    using Ixdalin.Security.Sdk._Internal.Interfaces;
    using Ixdalin.Security.Sdk._Internal.Operations;
    using Ixdalin.Security.Sdk.Dtos;
    using Ixdalin.Security.Sdk.Enumerations;
    using Ixdalin.Security.Sdk.Exceptions;
    using Ixdalin.Security.Sdk.Interfaces;
    using Ixdalin.Security.Sdk.Messages;
    using log4net;
    using NodaTime;
    using CameraStatesReply = _Internal.Commands.Replies.CameraStatesReply;
    using GetTimeFunction = _Internal.Functions.GetTimeFunction;
    using RetrieveCameraStatesFunction = _Internal.Functions.RetrieveCameraStatesFunction;
    using UnbypassPointsOperation = _Internal.Operations.UnbypassPointsOperation;

    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        /// Polls point states until the session token is canceled. A pass only reads points when
        /// the panel lacks the Points8000Full capability, but the loop and its delay keep running
        /// either way.
        /// </summary>
        private async Task MonitorPointStatesAsync(TimeSpan pollingInterval)
        {
            Log.Info(
                $"<{this._sessionId}> - MonitorPointStates - Polling Interval: {pollingInterval}"
            );
            // transactionNumber only advances on passes that actually read points, so ids run
            // point0, point1 and so on with no gaps.
            for (int transactionNumber = 0;;)
            {
                Log.Info(
                    $"<{this._sessionId}> - Point transaction number: {transactionNumber}"
                );
                if (this._cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    // The service is built on every pass, so a change in the capability is seen on
                    // the next pass and not only at start.
                    var panelCharacteristicsService =
                        await this._panelCharacteristicsServiceFactory.Make();
                    if (!panelCharacteristicsService.IsPieSupported(PieCodes.Points8000Full))
                    {
                        await this
                            .UpdatePointStatesAsync(
                                $"point{transactionNumber++}"
                            )
                            .ConfigureAwait(false);
                        Log
                            .Info(
                                $"<{this._sessionId}> - Current point states retrieved"
                            );
                    }

                    await Task.Delay(pollingInterval, this._cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    Log
                        .Info(
                            $"<{this._sessionId}> - Cancel occurred while monitoring points"
                        );
                    // When the session token caused the exception, the check at the top of the
                    // loop then sees it set and ends the loop.
                    continue;
                }
                catch (Exception ex)
                {
                    Log.Error($"<{this._sessionId}> - MonitorPointStates", ex);
                    // A failed poll waits out the interval too.
                    await WaitOutPollingIntervalAsync(pollingInterval).ConfigureAwait(false);
                    continue;
                }
            }

            Log.Info($"<{this._sessionId}> - MonitorPointStates canceled");
        }

        /// <summary>
        /// Does nothing when the session's features say cameras are unsupported; otherwise it runs
        /// one full camera metadata check per interval.
        /// </summary>
        private async Task MonitorCamerasAsync(TimeSpan pollingInterval)
        {
            if (!this._features.SupportsCameras)
            {
                return;
            }

            for (int transactionNumber = 0;;)
            {
                if (this._cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    // Passing the cancellation token means that if cancellation is already
                    // requested, the task is never started. That raises
                    // OperationCanceledException, which the first catch block handles. Unwrap
                    // makes the await wait for the camera check itself, so its failures reach the
                    // catch blocks and the delay starts only after it.
                    await Task.Factory
                        .StartNew(
                            () =>
                            {
                                // The lambda captures transactionNumber, so each started check
                                // gets the next number and the transaction ids come out as cam0,
                                // cam1 and so on.
                                return CheckCameraMetadata(transactionNumber++);
                            },
                            this._cancellationToken
                        )
                        .Unwrap()
                        .ConfigureAwait(false);

                    Log
                        .Info(
                            $"MonitorCamerasAsync - Delay {pollingInterval.TotalSeconds} seconds"
                        );
                    await Task.Delay(pollingInterval, this._cancellationToken)
                        .ConfigureAwait(false);
                    Log.Info($"MonitorCamerasAsync - Delay over");
                }
                catch (OperationCanceledException)
                {
                    Log
                        .Info(
                            $"<{this._sessionId}> - Cancel occurred while monitoring cameras"
                        );
                    continue;
                }
                catch (Exception ex)
                {
                    Log.Error($"<{this._sessionId}> - MonitorCameras", ex);
                    // A failed poll waits out the interval too.
                    await WaitOutPollingIntervalAsync(pollingInterval).ConfigureAwait(false);
                    continue;
                }
            }

            Log.Info($"MonitorCameras canceled");
        }

        /// <summary>
        /// Reads the panel clock once per interval, stores it and publishes it. Unlike the
        /// monitors, a failed read does not skip the delay: the same Task.Delay below runs after
        /// success or error.
        /// </summary>
        private async Task ScheduleGetPanelTime(TimeSpan pollingInterval)
        {
            Log
                .Info(
                    $"<{this._sessionId}> - Scheduling GetPanelTime every {pollingInterval} seconds"
                );

            // One handler is created and reused for every read in this loop.
            IFunctionHandler<GetTimeFunction, DateTime> getTimeHandler =
                this._functionHandlerFactory.CreateNewGetTimeFunctionHandler();

            for (int transactionNumber = 0;;)
            {
                try
                {
                    // Cancellation is checked inside the try so it reaches the catch that breaks
                    // out. A cancellation during the Task.Delay below is outside the try, so it
                    // ends the returned task as canceled instead.
                    this._cancellationToken.ThrowIfCancellationRequested();

                    Log.Info($"<{this._sessionId}> - Executing GetTimeFunction");
                    var function = new GetTimeFunction
                    {
                        TransactionId = $"time{transactionNumber++}"
                    };
                    var result = await getTimeHandler.HandleAsync(function)
                        .ConfigureAwait(false);

                    // The field is only overwritten after a successful read, so after an error it
                    // keeps the last good time.
                    this._currentPanelTime = result;
                    this._messageBus.Publish(
                        new PanelTimeEvent(this._sessionId, this._currentPanelTime)
                    );
                }
                catch (OperationCanceledException)
                {
                    Log.Info($"<{this._sessionId}> - ScheduleGetPanelTime canceled");
                    break;
                }
                catch (Exception ex)
                {
                    Log.Error($"<{this._sessionId}> - ScheduleGetPanelTime", ex);
                }

                await Task.Delay(pollingInterval, this._cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The three steps run in order and share no try block. An exception from any of them skips
        /// the rest and reaches the caller's catch blocks.
        /// </summary>
        private async Task CheckCameraMetadata(int transactionNumber = 0)
        {
            // This step must come first because the text step below asks the tracker for
            // configured cameras. A failed or canceled read returns without throwing, so the later
            // steps still run with whatever the tracker already held.
            await this.UpdateCamerasAsync($"cam{transactionNumber++}", "CheckCameraMetadata")
                      .ConfigureAwait(false);

            Log.Info($"<{this._sessionId}> - Current cameras retrieved");

            Log.Info($"<{this._sessionId}> - Checking camera text");
            // The function is given the cached camera text, the tracker's configured cameras, CRC
            // support and the primary language. Going by its name and inputs, it works out which
            // cameras need their text fetched again.
            var textUpdateFunction = new EntitiesNeedingTextUpdateFunction(
                EntityTextTypes.Camera
            )
            {
                CachedEntityTextList = SessionInfo.ProfileMetadata.CameraText,
                ConfiguredItems = _tracker.GetConfiguredCameraNumbers(),
                CrcsSupported = _features.SupportsCameraTextCrcs,
                Language = Languages.Primary
            };
            await UpdateEntityTextAsync(textUpdateFunction).ConfigureAwait(false);

            Log.Info($"<{this._sessionId}> - Starting camera address retrieval");
            await FetchChangedCameraAddresses()
                          .ConfigureAwait(false);

            Log.Info($"CheckCameraMetadata finished");
        }

        /// <summary>
        /// Reads the panel's camera list, passes it through the tracker to find what changed, and
        /// publishes one event per added or removed camera. sourceOfUpdateRequest is not used in
        /// the method body.
        /// </summary>
        private async Task UpdateCamerasAsync(
            string transactionId,
            string sourceOfUpdateRequest)
        {

            var function = new RetrieveCameraStatesFunction { TransactionId = transactionId };

            var handler = _functionHandlerFactory
                                  .CreateNewRetrieveCameraStatesFunctionHandler();

            Log.Info(
                $"[{transactionId}]: <{_sessionId}> - Executing RetrieveCameraStatesFunction"
            );
            CameraStatesReply camerasReply = await handler.HandleAsync(function)
                                                          .ConfigureAwait(false);

            // The check comes after the reply, so a reply that arrives after cancellation does not
            // touch the tracker and publishes nothing.
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // ActionResult is nullable here, so a null result also takes this failure path.
            // GetValueOrDefault below then reports it as the enum's default value.
            if (camerasReply.Command.ActionResult != ActionResults.Success)
            {
                Log
                    .Error(
                        $"[{transactionId}]: <{_sessionId}> - UpdateCameras failed: {camerasReply.Command.ActionResult}"
                    );

                _messageBus.Publish(
                    new OperationFailedEvent(
                        "UpdateCameras",
                        _sessionId,
                        camerasReply.Command.ActionResult.GetValueOrDefault(),
                        camerasReply.ToString(),
                        ""
                    )
                );

                return;
            }

            Log
                .Info(
                    $"[{transactionId}]: <{_sessionId}> - Retrieved Cameras {string.Join(", ", camerasReply.ConfiguredCameras)}"
                );

            // The tracker compares the new list with its own state. For example, if it reports
            // camera 3 as new and camera 1 as removed, one CameraAddedEvent for 3 and one
            // CameraRemovedEvent for 1 follow.
            CameraStatesChanges changedCameras = _tracker
               .DetermineChangedCameraStates(camerasReply.ConfiguredCameras);

            // Publish is called from several threads at once, and events within each set arrive in
            // no fixed order. Each ForEach returns only when done, so every added event is
            // published before any removed event.
            Parallel.ForEach(
                changedCameras.NewCameraNumbers,
                number =>
                {
                    _messageBus.Publish(
                        new CameraAddedEvent(_sessionId, number)
                    );
                }
            );
            Parallel.ForEach(
                changedCameras.RemovedCameraNumbers,
                number =>
                {
                    _messageBus.Publish(
                        new CameraRemovedEvent(_sessionId, number)
                    );
                }
            );
        }

        /// <summary>
        /// Unbypasses the given points and never rethrows. Callers learn of failures only through
        /// the message bus or the log.
        /// </summary>
        private async Task UnbypassPoints(List<int> pointNumbers)
        {
            var operationHandler = this._operationHandlerFactory
                                       .CreateNewUnbypassPointsOperationHandler();

            var operation = new UnbypassPointsOperation { PointNumbers = pointNumbers };

            // The panel's refusal gives an OperationFailedEvent that carries its action result.
            // Cancellation is only logged, and any other exception is reported as an
            // SdkErrorEvent.
            try
            {
                await operationHandler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationFailedException ex)
            {
                Log.Warn(
                    $"<{this._sessionId}> - UnbypassPoints: {ex.ActionResult}; operation: {operation}",
                    ex
                );

                this._messageBus.Publish(
                    new OperationFailedEvent(
                        "UnbypassPoints",
                        this._sessionId,
                        ex.ActionResult,
                        operation.ToString(),
                        ex.Message
                    )
                );
            }
            catch (OperationCanceledException)
            {
                // Nothing is published for a cancellation, since the session is shutting down.
                Log
                    .Info(
                        $"<{this._sessionId}> - Cancel occurred during operation: {operation}"
                    );
            }
            catch (Exception ex)
            {
                Log
                    .Error(
                        $"<{this._sessionId}> - UnbypassPoints; operation: {operation}",
                        ex
                    );

                this._messageBus.Publish(
                    new SdkErrorEvent(this._sessionId, operation.ToString(), ex)
                );
            }
        }
    }
}
