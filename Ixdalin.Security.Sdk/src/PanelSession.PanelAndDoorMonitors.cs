/*
 * Polls the panel for its overall state and for its doors on separate loops, turning differences
 * between polls into events on the message bus; it also fetches area states on demand and requests
 * door text updates. Each retrieval builds a function object with a transaction id, gets a fresh
 * handler from _functionHandlerFactory and awaits its reply, and a non-success result publishes
 * OperationFailedEvent instead of change events. The polling loops run until _cancellationToken is
 * canceled and wait one polling interval after every poll, whether it succeeded or threw. The
 * panel loop carries the last known PanelState from one poll into the next as the baseline for
 * comparison.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Cryptography.Interfaces;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Newtonsoft.Json;
using ServiceStack;
using Ixdalin.FeatureBits;

namespace Ixdalin.Security.Sdk
{
    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        /// Returns without publishing anything when the session is canceled during the call or the
        /// reply is not a success; otherwise it publishes one event per entry in each of the four
        /// changeset lists.
        /// </summary>
        private async Task UpdateAreaStates(string transactionId)
        {
            var function = new RetrieveAreaStatesFunction
            {
                TransactionId = transactionId
            };

            var functionHandler = _functionHandlerFactory.CreateNewRetrieveAreaStatesFunctionHandler();
            Log.Info($"<{_sessionId}> - UpdateAreaStates Executing function");
            AreaStatesReply reply = await functionHandler.HandleAsync(function).ConfigureAwait(false);

            // Checked after the await so that a reply arriving after shutdown publishes nothing.
            if (_cancellationToken.IsCancellationRequested) return;

            if (reply.Command.ActionResult != ActionResults.Success)
            {
                Log.Error($"<{_sessionId}> - UpdateAreaStates failed: {reply.Command.ActionResult}");

                // ActionResult is nullable here; GetValueOrDefault passes the enum's default when
                // the reply carries none.
                _messageBus.Publish(new OperationFailedEvent("UpdateAreaStates", _sessionId, reply.Command.ActionResult.GetValueOrDefault(), reply.ToString(), ""));
                return;
            }

            Log.Info(
                $"[{transactionId}]: <{_sessionId}> - Retrieved area states {string.Join(",", reply.NewAreaStates.Select(x => x.AreaNumber))}");

            // The changeset splits the reply into changed alarm states, changed arm states, added
            // areas and removed area numbers, and each list becomes its own event type below.
            AreaStatesChangeset changedAreaStates = _tracker.DetermineChangedAreaStates(reply.NewAreaStates);
            Log.Info($"<{_sessionId}> - Determined differences");
            // publish some messages
            Parallel.ForEach(changedAreaStates.ChangedAlarmStates, areaAlarmState =>
            {
                // Parallel.ForEach blocks until its whole list is done, so every alarm event is
                // published before any arm-state, added or removed event. Order within a list is
                // not fixed, and _messageBus.Publish is called from several threads at once.
                Log.Info($"<{_sessionId}> - Publish to session");
                _messageBus.Publish(new AreaAlarmStateEvent(_sessionId, areaAlarmState.AreaNumber, areaAlarmState.PreviousAreaAlarmState, areaAlarmState.NewAreaAlarmState));
            });

            Parallel.ForEach(changedAreaStates.ChangedArmStates, areaArmState =>
            {
                _messageBus.Publish(new AreaArmStateEvent(_sessionId, areaArmState.AreaNumber, areaArmState.PreviousAreaArmingState, areaArmState.PreviousIsReadyToArm, areaArmState.NewAreaArmingState, areaArmState.NewIsReadyToArm));
            });

            Parallel.ForEach(changedAreaStates.NewAreas, areaState =>
            {
                _messageBus.Publish(new AreaAddedEvent(_sessionId, areaState.AreaNumber, areaState.AreaArmingState, areaState.IsReady, areaState.Alarms));
            });

            Parallel.ForEach(changedAreaStates.RemovedAreaNumbers, removedAreaNumber =>
            {
                _messageBus.Publish(new AreaRemovedEvent(_sessionId, removedAreaNumber));
            });
        }
        
        /// <summary>
        /// Returns the baseline for the next poll: the new state on success, and currentPanelState
        /// unchanged on cancellation or failure, so a change that a failed poll misses is still
        /// reported by a later successful one.
        /// </summary>
        private async Task<PanelState> UpdatePanelState(string transactionId, PanelState currentPanelState)
        {
            var function = new ChangedPanelStateFunction
            {
                CurrentPanelState = currentPanelState,
                TransactionId = transactionId
            };

            var functionHandler = _functionHandlerFactory.CreateNewChangedPanelStateFunctionHandler();
            Log.Info($"<{_sessionId}> - Executing function");
            PanelStateChangeReply reply = await functionHandler.HandleAsync(function).ConfigureAwait(false);

            if (_cancellationToken.IsCancellationRequested) return currentPanelState;

            if (reply.Command.ActionResult != ActionResults.Success)
            {
                Log.Error($"<{_sessionId}> - UpdatePanelState failed: {reply.Command.ActionResult}");

                _messageBus.Publish(new OperationFailedEvent("UpdatePanelState", _sessionId, reply.Command.ActionResult.GetValueOrDefault(), reply.ToString(), ""));
                return currentPanelState;
            }

            Log.Info($"<{_sessionId}> - UpdatePanelState succeeded");
            
            // Each of the three fields is compared on its own; for example, if only PanelAcState
            // differs, only a PowerStateChangedEvent is published.
            PanelState newPanelState = reply.NewPanelState;
            if (currentPanelState.PanelBatteryState != newPanelState.PanelBatteryState)
            {
                _messageBus.Publish(new BatteryStateChangedEvent(_sessionId, currentPanelState.PanelBatteryState, newPanelState.PanelBatteryState));
            }

            if (currentPanelState.EventLogState != newPanelState.EventLogState)
            {
                _messageBus.Publish(new EventLogStateChangedEvent(_sessionId, currentPanelState.EventLogState, newPanelState.EventLogState));
            }

            if (currentPanelState.PanelAcState != newPanelState.PanelAcState)
            {
                _messageBus.Publish(new PowerStateChangedEvent(_sessionId, currentPanelState.PanelAcState, newPanelState.PanelAcState));
            }

            return newPanelState;
        }

        private async Task MonitorPanelStates(TimeSpan pollingInterval)
        {
            Log.Info($"<{_sessionId}> - Monitoring panel states; polling interval: {pollingInterval}");

            // A default PanelState is the first baseline, so the first successful poll publishes
            // an event for each compared field whose value differs from its default.
            PanelState currentlyKnownPanelState = new PanelState();

            int transactionNumber = 0;
            while (!_cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Post-increment gives the ids ps0, ps1 and so on; the counter advances even
                    // for polls that fail.
                    currentlyKnownPanelState = await UpdatePanelState($"ps{transactionNumber++}", currentlyKnownPanelState).ConfigureAwait(false);
                    Log.Info($"<{_sessionId}> - Current panel states retrieved");
                    // Throws OperationCanceledException when cancellation arrives during the wait,
                    // and the first catch handles it.
                    await Task.Delay(pollingInterval, _cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // The loop condition then sees the canceled token and ends the loop.
                    Log.Info($"<{_sessionId}> - Cancel occurred while monitoring panel state");
                }
                catch (Exception ex)
                {
                    Log.Error($"<{_sessionId}> - MonitorPanelStates", ex);
                    // A failed poll waits out the interval too.
                    await WaitOutPollingIntervalAsync(pollingInterval).ConfigureAwait(false);
                }
            }
            Log.Info($"<{_sessionId}> - MonitorPanelStates canceled");
        }

        /// <summary>
        /// The wait after a failed poll in every monitor: the polling interval, ended early by
        /// cancellation without throwing, so the loop then stops at its condition.
        /// </summary>
        private Task WaitOutPollingIntervalAsync(TimeSpan pollingInterval)
        {
            return Task.WhenAny(Task.Delay(pollingInterval, _cancellationToken));
        }

        private async Task MonitorDoors(TimeSpan pollingInterval)
        {
            // Without door support the method completes at once and no door polling happens.
            if (!_features.SupportsDoors)
                return;

            Log.Info($"<{_sessionId}> - Monitoring door metadata; polling interval: {pollingInterval}");

            // Logs the configured doors once, before the first poll, for comparison with later log
            // lines.
            Log.Info($"<{_sessionId}> - ConfiguredDoors at start of MonitorDoors: {string.Join(",", ConfiguredDoorsList)}");
            int transactionNumber = 0;
            while (!_cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // StartNew with an async lambda yields a Task<Task>; Unwrap makes the await
                    // wait for UpdateDoorStates to finish, so polls do not overlap and its
                    // exceptions reach the catch below.
                    await Task.Factory.StartNew(async () =>
                    {
                        // transactionNumber is captured by the lambda and incremented inside it, giving
                        // transaction ids ds0, ds1, and so on across polls.
                        await UpdateDoorStates("ds" + transactionNumber++).ConfigureAwait(false);
                    }, _cancellationToken).Unwrap().ConfigureAwait(false);
                    // As in the panel loop, this delay throws on cancellation and lands in the
                    // first catch.
                    await Task.Delay(pollingInterval, _cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // If the token was already canceled, StartNew returns a canceled task, and the
                    // await above also throws into this catch.
                    Log.Info($"<{_sessionId}> - Cancel occurred while monitoring doors");
                }
                catch (Exception ex)
                {
                    Log.Error($"<{_sessionId}> - MonitorDoorStates", ex);
                    // A failed poll waits out the interval too.
                    await WaitOutPollingIntervalAsync(pollingInterval).ConfigureAwait(false);
                }
            }
            Log.Info($"<{_sessionId}> - MonitorDoorStates canceled");
        }


        /// <summary>
        /// Only cancellation is caught here; any other exception from building the function or from
        /// UpdateEntityTextAsync goes to the caller.
        /// </summary>
        private async Task HandleDoorTextUpdate()
        {
            Log.Info("Checking door text");

            try
            {
                // The function receives the door texts cached in the session's profile metadata,
                // the configured doors and the CRC support flag, so UpdateEntityTextAsync can work
                // out which doors need new text.
                var updateDoorTextFunction = new EntitiesNeedingTextUpdateFunction(EntityTextTypes.Door)
                {
                    CachedEntityTextList = SessionInfo.ProfileMetadata.DoorText,

                    ConfiguredItems = this.ConfiguredDoorsList,
                    CrcsSupported = _features.SupportsDoorTextCrcs,
                    Language = Languages.Primary // we use the default language in case none is configured manually
                };

                Log.Info($"<{_sessionId}> - ConfiguredDoors before call to UpdateEntityText: {string.Join(",", updateDoorTextFunction.ConfiguredItems)}");

                // ensure up to date door texts
                await UpdateEntityTextAsync(updateDoorTextFunction).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred while updating output text");
            }
        }
    }
}
