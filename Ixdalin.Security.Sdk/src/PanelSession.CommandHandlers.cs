/*
 * Turns incoming commands into panel operations and refreshes door and output state for one panel
 * session. The OperationOn* methods log each command with the instance and session ids, copy its
 * fields into an operation object or argument list, and hand it to the session's processing
 * methods. UpdateDoorStates and UpdateOutputStates follow one pattern. They build a retrieve
 * function tagged with the transaction id and run it through a handler from the factory. If the
 * session's cancellation token has fired they drop the reply, and on any non-success result they
 * publish an OperationFailedEvent. Otherwise the shared tracker computes a change set, which is
 * published on the message bus as changed, added and removed events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Messages;
using Ixdalin.Security.Sdk._Internal.Operations;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Reactive.EventAggregator;

namespace Ixdalin.Security.Sdk
{
    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        /// Reads the panel's door states and publishes an event per difference the tracker reports.
        /// On a failed read the tracker is not called and a single OperationFailedEvent is
        /// published instead.
        /// </summary>
        private async Task UpdateDoorStates(string transactionId)
        {
            var retrieveDoorStatesFunction = new RetrieveDoorStatesFunction
            {
                TransactionId = transactionId,
            };

            // A handler is requested from the factory on every call rather than kept between
            // refreshes.
            var handler = _functionHandlerFactory.CreateNewRetrieveDoorStatesFunctionHandler();
            
            Log.Info(string.Format("<{0}> - Executing UpdateDoorStatusFunction", _sessionId));
            var reply = await handler.HandleAsync(retrieveDoorStatesFunction).ConfigureAwait(false);

            // A session cancelled while the reply was awaited discards it, so no failure event, no
            // tracker call and no door events follow.
            if (this._cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var actionResult = reply.Command.ActionResult;
            // Any action result other than Success counts as a failed read, including a null result,
            // which the check also treats as failure.
            if (actionResult != ActionResults.Success)
            {
                Log.Error(string.Format("<{0}> - UpdateDoorStates failed: {1}", this._sessionId, reply.Command.ActionResult));
                // GetValueOrDefault turns a null result into the enum's default value, so the
                // event always carries one. The reply's string form goes along as detail, and the
                // last argument is passed empty.
                this._messageBus.Publish(new OperationFailedEvent("UpdateDoorStates", this._sessionId, actionResult.GetValueOrDefault(), reply.ToString(), ""));
                return;
            }
            else
            {
                Log.Info(string.Format("{0}: <{1}> - Retrieved door states {2}", transactionId, this._sessionId, string.Join(",", reply.NewDoorStates.Select(x=> x.DoorNumber))));
                // The tracker receives the full list of door states just read, not only the
                // differences.
                var changeSet = _tracker.DetermineChangedDoorStates(reply.NewDoorStates);

                // Parallel.ForEach returns only once every item is published. So all changed
                // events go out before any added event, and all added events before any removed
                // one. Within one group, events are published from several threads at once and
                // their order is not fixed.
                Parallel.ForEach(changeSet.ChangedDoorStates, change => _messageBus.Publish(new DoorStateChangedEvent(_sessionId, change.DoorNumber, change.PreviousDoorState, change.NewDoorState)));
                Parallel.ForEach(changeSet.NewDoors, newDoor => _messageBus.Publish(new DoorAddedEvent(_sessionId, newDoor.DoorNumber, newDoor.DoorMode)));
                Parallel.ForEach(changeSet.RemovedDoorNumbers, doorNumber => _messageBus.Publish(new DoorRemovedEvent(_sessionId, doorNumber)));
            }
        }

        /// <summary>
        /// Reads the configured outputs and their states and publishes a changed, added or removed
        /// event per output. A failed read publishes one OperationFailedEvent and leaves the
        /// tracker unchanged.
        /// </summary>
        private async Task UpdateOutputStates(string transactionId)
        {
            var retrieveOutputStatesFunction = new RetrieveOutputStatesFunction
            {
                TransactionId = transactionId,
            };

            var handler = _functionHandlerFactory.CreateNewRetrieveOutputStatesFunctionHandler();

            Log.Info(string.Format("<{0}> - Executing RetrieveOutputStatesFunction", _sessionId));
            var reply = await handler.HandleAsync(retrieveOutputStatesFunction).ConfigureAwait(false);

            // Same rule as for doors: a cancelled session drops the reply without publishing
            // anything.
            if (this._cancellationToken.IsCancellationRequested)
            {
                return;
            }

            var actionResult = reply.Command.ActionResult;
            if (actionResult != ActionResults.Success)
            {
                Log.Error(string.Format("<{0}> - UpdateOutputStates failed: {1}", this._sessionId, reply.Command.ActionResult));
                // Failures are reported under the operation name UpdateOutputStates, with the same
                // default-value handling of a null result as for doors.
                this._messageBus.Publish(new OperationFailedEvent("UpdateOutputStates", this._sessionId, actionResult.GetValueOrDefault(), reply.ToString(), ""));
                return;
            }
            else
            {
                Log.Info(string.Format("{0}: <{1}> - Retrieved output states {2}", transactionId, this._sessionId, string.Join(",", reply.NewConfiguredOutputs)));
                // With no output configured the handler sends no state query and leaves the states
                // null; every output the tracker knew is then removed.
                var changeSet = _tracker.DetermineChangedOutputStates(reply.NewConfiguredOutputs, reply.NewOutputStates ?? new List<OutputState>());

                // Output events carry only the output number and its on/off flag. As with doors,
                // each group completes before the next begins.
                Parallel.ForEach(changeSet.ChangedOutputStates, change => _messageBus.Publish(new OutputStateChangedEvent(_sessionId, change.Number, change.IsOn)));
                Parallel.ForEach(changeSet.NewOutputs, newOutput => _messageBus.Publish(new OutputAddedEvent(_sessionId, newOutput.Number, newOutput.IsOn)));
                Parallel.ForEach(changeSet.RemovedOutputNumbers, outputNumber => _messageBus.Publish(new OutputRemovedEvent(_sessionId, outputNumber)));
            }
        }

        /// <summary>
        /// Each OperationOn* method is async void, so its caller regains control at the first
        /// incomplete await and cannot await or observe completion. Here the areas, command, force
        /// flag and tracking id map one to one onto an AreaOperation.
        /// </summary>
        private async void OperationOnAreaAsync(ArmAreasCommand armAreasCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Set Areas {2} to {3}", this.InstanceId, this._sessionId, string.Join<int>(",", armAreasCommand.AreaNumbers), armAreasCommand.AreaCommand));
            var operation = new AreaOperation()
            {
                AreaCommand = armAreasCommand.AreaCommand,
                AreaNumberList = armAreasCommand.AreaNumbers,
                TryForceIfFails = armAreasCommand.TryForceIfFails,
                TrackingId = armAreasCommand.TrackingId
            };
            await this.ProcessAreaAsync(operation).ConfigureAwait(false);
        }

        private async void OperationOnDoorAsync(SetDoorModeCommand setDoorModeCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Set Door {2} to {3}", this.InstanceId, this._sessionId, setDoorModeCommand.DoorNumber, setDoorModeCommand.DoorCommand));
            // Only the door number and command are copied, so unlike area operations no tracking
            // id reaches the door operation.
            var operation = new DoorOperation()
            {
                DoorCommand = setDoorModeCommand.DoorCommand,
                DoorNumber = setDoorModeCommand.DoorNumber
            };

            await this.ProcessDoorAsync(operation).ConfigureAwait(false);
        }

        private async void OperationOnOutputAsync(ControlOutputCommand controlOutputCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Set Output {2} to {3}", this.InstanceId, this._sessionId, controlOutputCommand.OutputNumber, controlOutputCommand.OutputCommand));
            // As with doors, only the number and command are carried into the operation.
            var operation = new OutputOperation()
            {
                OutputCommand = controlOutputCommand.OutputCommand,
                OutputNumber = controlOutputCommand.OutputNumber
            };

            // The second argument is the same fixed string for every output command.
            await this.ProcessOutputAsync(operation, "RegisterForEvents").ConfigureAwait(false);
        }

        /// <summary>
        /// Two overloads share this name; the command's static type picks bypass or unbypass, and
        /// only the point numbers are passed on.
        /// </summary>
        private async void OperationOnPointsAsync(BypassPointsCommand bypassPointsCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Bypass Points {2}", this.InstanceId, this._sessionId, string.Join<int>(",", bypassPointsCommand.PointNumbers)));
            await this.BypassPointsAsync(bypassPointsCommand.PointNumbers).ConfigureAwait(false);
        }

        /// <summary>
        /// Delegates to UnbypassPoints, whose name lacks the Async suffix used by the other calls
        /// but is awaited the same way.
        /// </summary>
        private async void OperationOnPointsAsync(UnbypassPointsCommand unbypassPointsCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Unbypass Points {2}", this.InstanceId, this._sessionId, string.Join<int>(",", unbypassPointsCommand.PointNumbers)));
            await this.UnbypassPoints(unbypassPointsCommand.PointNumbers).ConfigureAwait(false);
        }

        /// <summary>
        /// The bell overloads are chosen by command type and pass only the area numbers.
        /// </summary>
        private async void OperationOnBellsAsync(SilenceBellsCommand silenceBellsCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Silence Bells in Areas {2}", this.InstanceId, this._sessionId, string.Join<int>(",", silenceBellsCommand.AreaNumbers)));
            await this.SilenceBellsAsync(silenceBellsCommand.AreaNumbers).ConfigureAwait(false);
        }

        private async void OperationOnBellsAsync(ActivateBellsCommand activateBellsCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Activate Bells in Areas {2}", this.InstanceId, this._sessionId, string.Join<int>(",", activateBellsCommand.AreaNumbers)));
            await this.ActivateBellsAsync(activateBellsCommand.AreaNumbers).ConfigureAwait(false);
        }
   
        /// <summary>
        /// Only the area numbers reach ResetSensorsAsync; nothing is published here once it
        /// finishes.
        /// </summary>
        private async void OperationOnSensorsAsync(ResetSensorsCommand resetSensorsCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Reset Sensors in Areas {2}", this.InstanceId, this._sessionId, string.Join<int>(",", resetSensorsCommand.AreaNumbers)));
            await this.ResetSensorsAsync(resetSensorsCommand.AreaNumbers).ConfigureAwait(false);
        }

        private async void OperationOnWatchModeAsync(SetWatchModeStateCommand setWatchModeStateCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Set Watch Mode in Areas {2} to {3}", this.InstanceId, this._sessionId, string.Join<int>(",", setWatchModeStateCommand.AreaNumbers), setWatchModeStateCommand.WatchModeState));
            // Area numbers and the requested watch mode state are passed unchanged as two separate
            // arguments.
            await this.SetWatchModeStateAsync(setWatchModeStateCommand.AreaNumbers, setWatchModeStateCommand.WatchModeState).ConfigureAwait(false);
        }

        private async void OperationOnReportAsync(SendReportCommand sendReportCommand)
        {
            Log.Info(string.Format("Instance {0}: <{1}> - SendReport {2}", this.InstanceId, this._sessionId, sendReportCommand.DiagnosticReport));
            // The diagnostic report object is passed through as is, after being logged in its
            // string form.
            await this.SendReportAsync(sendReportCommand.DiagnosticReport).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the other handlers, this one publishes its result. Once the read completes, the
        /// panel time is sent as a PanelTimeEvent for this session.
        /// </summary>
        private async void RetrievePanelTimeAsync()
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Get Panel Time", this.InstanceId, this._sessionId));
            var panelTime = await this.GetPanelTimeAsync().ConfigureAwait(false);
            _messageBus.Publish(new PanelTimeEvent(_sessionId, panelTime));
        }

        private async void SettingPanelTimeAsync()
        {
            Log.Info(string.Format("Instance {0}: <{1}> - Set Panel Time", this.InstanceId, this._sessionId));
            // No event follows the set, and no time value is passed from here; the method only
            // logs and awaits the call.
            await this.SetPanelTimeAsync().ConfigureAwait(false);
        }
    }
}
