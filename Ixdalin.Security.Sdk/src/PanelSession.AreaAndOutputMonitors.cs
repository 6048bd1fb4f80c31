namespace Ixdalin.Security.Sdk
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixdalin.FeatureBits;
    using Ixdalin.Security.Sdk._Internal;
    using Ixdalin.Security.Sdk._Internal.Functions;
    using Ixdalin.Security.Sdk._Internal.Interfaces;
    using Ixdalin.Security.Sdk.Dtos;
    using Ixdalin.Security.Sdk.Enumerations;
    using Ixdalin.Security.Sdk.Exceptions;
    using Ixdalin.Security.Sdk.Interfaces;
    using Ixdalin.Security.Sdk.Messages;


    /// <summary>
    ///     The panel session.
    /// </summary>
    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        ///     Updates the point states.
        ///     Retrieves the current point states first and then raises the events for the changes
        /// </summary>
        /// <param name="transactionId">
        ///     The transaction id.
        /// </param>
        /// <returns>
        ///     The <see cref="Task" />.
        /// </returns>
        public async Task UpdatePointStatesAsync(string transactionId)
        {
            RetrievePointStatesFunction function = new RetrievePointStatesFunction { TransactionId = transactionId };

            IFunctionHandler<RetrievePointStatesFunction, _Internal.Commands.Replies.PointStatesReply> handler =
                _functionHandlerFactory.CreateNewRetrievePointStatesFunctionHandler();

            Log.Info($"[{transactionId}]: <{_sessionId}> - Executing RetrievePointStatesFunction");
            var reply = await handler.HandleAsync(function).ConfigureAwait(false);

            // A reply that arrives after cancellation is dropped. No events are published and the
            // tracker is not consulted.
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (reply.Command.ActionResult != ActionResults.Success)
            {
                Log.Error($"[{transactionId}]: <{_sessionId}> - UpdatePointStates failed: {reply.Command.ActionResult}");
                // ActionResult may be null; GetValueOrDefault then reports the enum's default
                // value.
                _messageBus.Publish(new OperationFailedEvent(
                    "UpdatePointStates",
                    _sessionId,
                    reply.Command.ActionResult.GetValueOrDefault(),
                    reply.ToString(),
                    ""));
            }
            else
            {
                Log.Info($"[{transactionId}]: <{_sessionId}> - Retrieved point states {string.Join(", ", reply.NewPointStates.Select(x => x.Number))}");

                // The tracker compares the new states against what it already holds. The changeset
                // holds only the differences, not the full list.
                PointStatesChangeset changeset = _tracker.DetermineChangedPointStates(reply.NewPointStates);

                Log.Info($"[{transactionId}]: <{_sessionId}> - Point state changes - Added: {string.Join(",", changeset.NewPoints.Select(x => x.Number))}," +
                         $" Removed:{string.Join(",", changeset.RemovedPointNumbers)},  Changed:{string.Join(",", changeset.ChangedPointStates.Select(x => x.Number))}");

                // Just raise the 'changed' events
                foreach (var pointStateChange in changeset.ChangedPointStates)
                {
                    Log.Info($"[{transactionId}]: Raising PointStateChanged: {pointStateChange}");
                    _messageBus.Publish(new PointStateChangedEvent(
                                            _sessionId,
                                            pointStateChange.Number,
                                            pointStateChange.PreviousPointFaultState,
                                            pointStateChange.PreviousPointStatus,
                                            pointStateChange.NewPointFaultState,
                                            pointStateChange.NewPointStatus));
                }

                // For new added points, raise the 'added' event
                foreach (var newPoint in changeset.NewPoints)
                {
                    _messageBus.Publish(new PointAddedEvent(_sessionId, newPoint.Number, newPoint.PointFaultState, newPoint.PointStatus));
                }

                // For removed point numbers, raise 'removed' event
                foreach (var pointNumber in changeset.RemovedPointNumbers)
                {
                    _messageBus.Publish(new PointRemovedEvent(_sessionId, pointNumber));
                }
            }
        }

        /// <summary>
        ///     The monitor output states.
        /// </summary>
        /// <param name="pollingInterval">
        ///     The polling interval.
        /// </param>
        /// <returns>
        ///     The <see cref="Task" />.
        /// </returns>
        public async Task MonitorOutputStatesAsync(TimeSpan pollingInterval)
        {
            IPanelCharacteristicsService panelCharacteristicsService = await _panelCharacteristicsServiceFactory.Make();

            Log.Info($"MonitorOutputStatesAsync - Polling Interval: {pollingInterval}");

            while (!_cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // StartNew with an async lambda yields a Task<Task>; Unwrap makes this await
                    // wait for the output-state and text updates, so the delay starts only after
                    // them and their exceptions reach the catch blocks below.
                    await Task.Factory.StartNew(
                        async () => 
                        {
                            await UpdateOutputStates("mos");
                            await UpdateOutputTextAsync();
                        }).Unwrap();

                    await Task.Delay(pollingInterval, _cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    Log.Info($"<{_sessionId}> - Cancel occurred while monitoring outputs");
                }
                catch (Exception e)
                {
                    Log.Error($"<{_sessionId}> - MonitorOutputStates", e);
                    // A failed poll waits out the interval too.
                    await WaitOutPollingIntervalAsync(pollingInterval).ConfigureAwait(false);
                }
            }

            Log.Info($"<{_sessionId}> - MonitorOutStates canceled");
        }

        private async Task UpdateOutputTextAsync()
        {
            try
            {
                Log.Info($"<{_sessionId}> - Checking output text");
                // Text is compared against the cached profile output text for the configured
                // output numbers. CRCs are used only if the panel feature reports support.
                EntitiesNeedingTextUpdateFunction textUpdateFunction = new EntitiesNeedingTextUpdateFunction(EntityTextTypes.Output)
                {
                    CachedEntityTextList = this.SessionInfo.ProfileMetadata.OutputText,
                    ConfiguredItems = _tracker.GetConfiguredOutputNumbers(),
                    CrcsSupported = _features.SupportsOutputTextCrcs,
                    Language = Languages.Primary
                };

                await UpdateEntityTextAsync(textUpdateFunction).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred while updating output text");
            }
        }

        /// <summary>
        ///     Monitors the area states and, every so often, the area text.
        /// </summary>
        /// <param name="pollingInterval">
        ///     The polling interval.
        /// </param>
        /// <param name="metadataRetrievalFactor">
        ///     The number of polling cycles per area text check.
        /// </param>
        /// <returns>
        ///     The <see cref="Task" />.
        /// </returns>
        public async Task MonitorAreaStatesAsync(TimeSpan pollingInterval, int metadataRetrievalFactor)
        {
            Log.Info($"<{_sessionId}> - MonitorAreaStates - Polling Interval: {pollingInterval}; metadata factor: {metadataRetrievalFactor}");

            int transactionNumber = 0;

            while (true)
            {
                Log.Info($"<{_sessionId}> - Area transaction number: {transactionNumber}");

                // Checked at the top of each pass because the loop condition is always true. This
                // is the only way out of the loop.
                if (_cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    int count;

                    if (!_features.SupportsPies)
                    {
                        // Post-increment means the first transaction id is "as0".
                        await UpdateAreaStates($"as{transactionNumber++}").ConfigureAwait(false);
                        Log.Info($"<{_sessionId}> - MonitorAreaStates Current area states retrieved");
                    }

                    // Copied into a local so the lambda uses this cycle's value rather than a
                    // later one. When no area poll was sent, the counter is advanced here, so it
                    // still counts the cycles for the area text check.
                    count = _features.SupportsPies ? ++transactionNumber : transactionNumber;

                    // Unwrap makes the await cover the whole text update, so it ends before the
                    // delay and its failures reach the catch blocks below. Passing the token
                    // makes the task cancel if the token is already set before the lambda
                    // starts; that cancellation is caught below.
                    await Task.Factory.StartNew(
                        async () =>
                        {
                            // Area text is checked only on cycles where count %
                            // metadataRetrievalFactor == 1. With a factor of 3 that is counts 1,
                            // 4, 7 and so on. A factor of 0 or 1 checks on every cycle.
                            if (metadataRetrievalFactor > 1 && count % metadataRetrievalFactor != 1)
                            {
                                return;
                            }

                            Log.Info($"<{_sessionId}> - Checking area text");

                            try
                            {
                                // Same check as for outputs, but against the cached area text and
                                // configured area numbers.
                                EntitiesNeedingTextUpdateFunction textUpdateFunction = new EntitiesNeedingTextUpdateFunction(EntityTextTypes.Area)
                                {
                                    CachedEntityTextList = this.SessionInfo.ProfileMetadata.AreaText,
                                    ConfiguredItems = _tracker.GetConfiguredAreaNumbers(),
                                    CrcsSupported = _features.SupportsAreaTextCrcs,
                                    Language = Languages.Primary
                                };

                                await UpdateEntityTextAsync(textUpdateFunction).ConfigureAwait(false);
                            }
                            catch (OperationCanceledException)
                            {
                                Log.Info($"<{_sessionId}> - Cancel occurred while updating output text");
                            }
                        },
                        _cancellationToken).Unwrap().ConfigureAwait(false);

                    await Task.Delay(pollingInterval, _cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    Log.Info($"<{_sessionId}> - Cancel occurred while monitoring areas");
                }
                catch (Exception e)
                {
                    Log.Error($"<{_sessionId}> - MonitorAreaStates", e);
                    // A failed poll waits out the interval too.
                    await WaitOutPollingIntervalAsync(pollingInterval).ConfigureAwait(false);
                }
            }

            Log.Info($"<{_sessionId}> - MonitorAreaStates canceled");
        }
    }
}
