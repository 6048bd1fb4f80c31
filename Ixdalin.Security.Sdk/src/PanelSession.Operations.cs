/*
 * These methods send commands to an alarm panel and read its clock for the session. Most of them
 * follow the same pattern: build an operation object, get a new handler from the operation or
 * function handler factory, and await it. Failures are turned into message-bus events instead of
 * being thrown, so the task usually completes normally even when the panel rejects the command.
 * The panel time is cached in _currentPanelTime, and a successful SetPanelTimeAsync clears that
 * cache so the next GetPanelTimeAsync queries the panel again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Operations;
using Newtonsoft.Json;
using Reactive.EventAggregator;

namespace Ixdalin.Security.Sdk
{
    internal partial class PanelSession : IPanelSession
    {
        #region SetPanelTimeAsync

        public async Task SetPanelTimeAsync()
        {
            // The time sent is the host machine's local clock at the moment the operation is
            // built, not UTC.
            var operation = new SetTimeOperation { DateTime = DateTime.Now };
            // Each call gets a new handler from the factory, so no handler state is shared between
            // calls.
            var handler = _operationHandlerFactory.CreateNewSetTimeOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
                // default(DateTime) marks "not cached" for GetPanelTimeAsync. Clearing it only
                // after the handler succeeds makes the next read fetch the newly set time, while a
                // failed set keeps the old cached value.
                _currentPanelTime = default(DateTime); // reset current panel date time
            }
            catch (OperationFailedException ex)
            {
                // There is no separate cancellation catch in this method, so an
                // OperationCanceledException falls through to the general catch below and is
                // published as an SdkErrorEvent.
                _messageBus.Publish(new OperationFailedEvent("SetPanelTime", _sessionId, ex.ActionResult,
                    operation.ToString(), ex.Message));
            }
            catch (Exception ex)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }

        #endregion

        #region GetPanelTimeAsync

        /// <summary>
        /// There is no try/catch here, unlike the command methods, so any exception from the
        /// function handler reaches the caller and nothing is cached.
        /// </summary>
        public async Task<DateTime> GetPanelTimeAsync()
        {
            // A panel reply equal to default(DateTime) would not stay cached, and the panel would
            // be queried again on every call.
            if (_currentPanelTime == default(DateTime))
            {
                var function = new GetTimeFunction();
                var handler = _functionHandlerFactory.CreateNewGetTimeFunctionHandler();
                // Once set, this value is returned without contacting the panel until
                // SetPanelTimeAsync resets it.
                _currentPanelTime = await handler.HandleAsync(function).ConfigureAwait(false);
            }

            return _currentPanelTime;
        }
        #endregion

        #region ResetSensorsAsync

        /// <summary>
        /// The area list is passed through unchanged; this method applies no null or empty check
        /// before the handler sees it.
        /// </summary>
        public async Task ResetSensorsAsync(List<int> areaNumberList)
        {
            var operation = new ResetSensorsOperation { AreaNumberList = areaNumberList };
            var handler = _operationHandlerFactory.CreateNewResetSensorsOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is only logged, with no bus event, and the task completes normally
                // for the caller.
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (OperationFailedException ex)
            {
                // The exception's ActionResult is forwarded so subscribers can see the panel's
                // reason. The first argument is the name that subscribers see for this command.
                _messageBus.Publish(new OperationFailedEvent("ResetSensors", _sessionId, ex.ActionResult,
                    operation.ToString(), ex.Message));
            }
            catch (Exception ex)
            {
                // Any other exception becomes an SdkErrorEvent, which carries the exception object
                // but no ActionResult.
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }

        #endregion

        #region SilenceBellsAsync

        /// <summary>
        /// Same flow as ResetSensorsAsync, with a silence-bells operation over the given areas.
        /// </summary>
        public async Task SilenceBellsAsync(List<int> areaNumberList)
        {
            var operation = new SilenceBellsOperation { AreaNumberList = areaNumberList };
            var handler = _operationHandlerFactory.CreateNewSilenceBellsOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (OperationFailedException ex)
            {
                _messageBus.Publish(new OperationFailedEvent("SilenceBells", _sessionId, ex.ActionResult,
                    operation.ToString(), ex.Message));
            }
            catch (Exception ex)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }

        #endregion

        #region ActivateBellsAsync

        /// <summary>
        /// Same flow as ResetSensorsAsync, with an activate-bells operation over the given areas.
        /// </summary>
        public async Task ActivateBellsAsync(List<int> areaNumberList)
        {
            var operation = new ActivateBellsOperation { AreaNumberList = areaNumberList };
            var handler = _operationHandlerFactory.CreateNewActivateBellsOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (OperationFailedException ex)
            {
                _messageBus.Publish(new OperationFailedEvent("ActivateBells", _sessionId, ex.ActionResult,
                    operation.ToString(), ex.Message));
            }
            catch (Exception ex)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }
        #endregion

        #region SetWatchModeStateAsync

        /// <summary>
        /// Both the area list and the target watch-mode state go into one operation, so every
        /// listed area is asked for the same state.
        /// </summary>
        public async Task SetWatchModeStateAsync(List<int> areaNumberList, WatchModeStates watchModeState)
        {
            var operation = new SetWatchModeStateOperation { AreaNumberList = areaNumberList, WatchModeState = watchModeState };
            var handler = _operationHandlerFactory.CreateNewSetWatchModeStateOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (OperationFailedException ex)
            {
                _messageBus.Publish(new OperationFailedEvent("SetWatchModeState", _sessionId, ex.ActionResult,
                    operation.ToString(), ex.Message));
            }
            catch (Exception ex)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }
        #endregion

        #region ProcessAreaAsync

        /// <summary>
        /// The caller builds the AreaOperation itself, so this method only picks the handler and
        /// maps failures.
        /// </summary>
        public async Task ProcessAreaAsync(AreaOperation operation)
        {
            var handler = _operationHandlerFactory.CreateNewAreaOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (OperationFailedException ex)
            {
                // The event name here is "ProcessArmOperation", not the method name, and
                // subscribers matching on the name must use this string.
                _messageBus.Publish(new OperationFailedEvent("ProcessArmOperation", _sessionId, ex.ActionResult,
                    operation.ToString(), ex.Message));
            }
            catch (Exception ex)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }

        #endregion

        #region SendReportAsync

        /// <summary>
        /// Only the diagnostic report selector is sent, and the failures are mapped the same way as
        /// the other commands.
        /// </summary>
        public async Task SendReportAsync(DiagnosticReports diagnosticReport)
        {
            var operation = new SendReportOperation { DiagnosticReport = diagnosticReport };
            var handler = _operationHandlerFactory.CreateNewSendReportOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (OperationFailedException ex)
            {
                _messageBus.Publish(new OperationFailedEvent("SendReport", _sessionId, ex.ActionResult,
                   operation.ToString(), ex.Message));
            }
            catch (Exception ex)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }
        #endregion

        #region ProcessDoorAsync

        /// <summary>
        ///     This method handles a door operation
        /// </summary>
        /// <param name="operation">identifies the door to operate on</param>
        public async Task ProcessDoorAsync(DoorOperation operation)
        {
            // As with ProcessAreaAsync, the caller supplies the operation. A failure is reported
            // under the name "ProcessDoorOperation".
            var handler = _operationHandlerFactory.CreateNewDoorOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (OperationFailedException ex)
            {
                _messageBus.Publish(new OperationFailedEvent("ProcessDoorOperation", _sessionId, ex.ActionResult,
                    operation.ToString(), ex.Message));
            }
            catch (Exception ex)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }
        #endregion

        #region ProcessOutputAsync

        /// <summary>
        ///     This method handles an output request
        /// </summary>
        /// <param name="operation">identifies the output to operate on and pin state</param>
        /// <param name="sender">caller of the operation</param>
        public async Task ProcessOutputAsync(OutputOperation operation, string sender)
        {
            // Unlike the other commands, every non-cancel failure here is published as an
            // OperationFailedEvent, never as an SdkErrorEvent, and it is also logged as an error.
            var handler = _operationHandlerFactory.CreateNewOutputOperationHandler();
            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (Exception ex)
            {
                // This is the fallback result when the exception did not come from the panel. For
                // example, a timeout or serialization error is published with
                // ActionResults.Unknown, while an OperationFailedException contributes its own
                // ActionResult.
                ActionResults actionResult = ActionResults.Unknown;

                if (ex is OperationFailedException)
                {
                    actionResult = (ex as OperationFailedException).ActionResult;
                }

                // The sender string only appears in the log line, not in the published event.
                Log.Error($"<{_sessionId}> - {sender}:{actionResult}; operation: {operation}", ex);
                _messageBus.Publish(new OperationFailedEvent("ProcessOutputOperation", _sessionId, actionResult,
                    operation.ToString(), ex.Message));
            }
        }
        #endregion

        #region BypassPointsAsync
        /// <summary>
        /// The point numbers are sent as given in a single bypass operation, and this method
        /// applies no null or empty check.
        /// </summary>
        public async Task BypassPointsAsync(List<int> pointNumbers)
        {
            var operation = new BypassPointsOperation { PointNumbers = pointNumbers };
            var handler = _operationHandlerFactory.CreateNewBypassPointsOperationHandler();

            try
            {
                await handler.HandleAsync(operation).ConfigureAwait(false);
            }
            catch (OperationFailedException ex)
            {
                // A panel rejection is logged as a warning before the event is published, so it
                // shows up in the log as well as on the bus.
                Log.Warn($"<{_sessionId}> - BypassPoints:{ex.ActionResult}; operation: {operation}");
                _messageBus.Publish(new OperationFailedEvent("BypassPoints", _sessionId, ex.ActionResult,
                    operation.ToString(), ex.Message));
            }
            catch (OperationCanceledException)
            {
                // The catch order differs from the other methods, but each catch handles a
                // different exception type, so cancellation is still only logged.
                Log.Info($"<{_sessionId}> - Cancel occurred during operation: {operation}");
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged as errors with the exception and then published
                // as an SdkErrorEvent, so the caller's task still completes normally.
                Log.Error($"<{_sessionId}> - BypassPoints; operation: {operation}", ex);
                _messageBus.Publish(new SdkErrorEvent(_sessionId, operation.ToString(), ex));
            }
        }
        #endregion
    }
}
