/*
 * Handles a panel session's configuration-change notice and its user, text and camera-metadata
 * commands. Each handler is async void, so callers cannot await it. The configuration handler
 * first cycles the session's subscriptions, then runs only the checks for event types in
 * _requestedEvents. The refresh handlers move their checks onto the task scheduler with
 * _cancellationToken; the user and camera handlers also wait for the check to finish and log its
 * failure.
 */
namespace Ixdalin.Security.Sdk
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Autofac;
    using Ixdalin.Cryptography.Interfaces;
    using Ixdalin.Security.Sdk._Internal;
    using Ixdalin.Security.Sdk._Internal.Operations;
    using Ixdalin.Security.Sdk.Dtos;
    using Ixdalin.Security.Sdk.Enumerations;
    using Ixdalin.Security.Sdk.Interfaces;
    using Ixdalin.Security.Sdk.Messages;
    using Ixdalin.Security.SDK.Messages;
    using global::Reactive.EventAggregator;
    using Interfaces;

    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        /// Async void, so callers cannot await it, and a failure is logged here: rethrown, it
        /// would reach no caller and end the process.
        /// </summary>
        private async void OnConfigurationChangedWhisper()
        {
            try
            {
                Log.Info($"Instance {InstanceId}: <{_sessionId}> - Configuration changed");
                // The subscriptions are cycled before any check runs, and each step is awaited in
                // turn. If this step throws, control jumps to the catch blocks and none of the
                // checks below run for this notice.
                await _operationHandlerFactory.CreateNewCycleSubscriptionsOperationHandler()
                    .HandleAsync(new CycleSubscriptionsOperation { SessionId = _sessionId })
                    .ConfigureAwait(false);

                // User changes are checked only when the event was requested and the panel
                // supports user management. If either is false the check is skipped, even when the
                // other holds.
                if (
                    _requestedEvents.Any(x => x.PanelEvent == PanelEvents.UserChanges) &&
                    _features.SupportsUserManagement)
                {
                    await CheckForUserChangesAsync().ConfigureAwait(false);
                }

                if (_requestedEvents.Any(x => x.PanelEvent == PanelEvents.AuthorityMaps))
                {
                    await MonitorAuthorityLevelsAsync().ConfigureAwait(false);
                }

                if (_requestedEvents.Any(x => x.PanelEvent == PanelEvents.AreaAndPointStateChanges))
                {
                    await CheckForConfiguredAreaChangesAsync().ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException exception)
            {
                // These specific catches must come before the general one. Cancellation and
                // disposal are logged as information, while any other exception is logged as an
                // error.
                Log.Info($"<{_sessionId}> - ConfigurationChangedWhisper {exception.Message}");
            }
            catch (ObjectDisposedException exception)
            {
                Log.Info($"<{_sessionId}> - ConfigurationChangedWhisper {exception.Message}");
            }
            catch (Exception exception)
            {
                Log.Error($"<{_sessionId}> - ConfigurationChangedWhisper", exception);
            }
        }

        /// <summary>
        /// Like the other user-command handlers below, this one logs the request and then awaits
        /// the matching async method, which does the work for the command.
        /// </summary>
        private async void OnAddPanelUserCommand(AddPanelUserCommand command)
        {
            Log.Info($"Instance {InstanceId}: <{_sessionId}> - Add Panel User");
            await AddPanelUserAsync(command).ConfigureAwait(false);
        }

        private async void OnUpdatePanelUserCommand(UpdatePanelUserCommand command)
        {
            Log.Info($"Instance {InstanceId}: <{_sessionId}> - Update Panel User");
            await UpdatePanelUserAsync(command).ConfigureAwait(false);
        }

        private async void OnDeletePanelUserCommand(DeletePanelUserCommand command)
        {
            Log.Info($"Instance {InstanceId}: <{_sessionId}> - Delete Panel User");
            await DeletePanelUserAsync(command).ConfigureAwait(false);
        }

        private async void OnGetPanelUserCommand(GetPanelUserCommand command)
        {
            Log.Info($"Instance {InstanceId}: <{_sessionId}> - Get Panel User");
            await GetPanelUserAsync(command).ConfigureAwait(false);
        }

        private async void RefreshUsers(RefreshUserNamesCommand command)
        {
            Log.Info($"Instance {InstanceId}: RefreshUserNamesCommand");

            // StartNew with an async lambda returns a Task<Task>. Unwrap makes the await wait
            // until the user check completes, so its failure is caught and logged here; it is not
            // rethrown, as this method is async void.
            try
            {
                // If _cancellationToken is already cancelled, StartNew returns a cancelled task.
                // The await then throws TaskCanceledException, which the catch below logs as an
                // error.
                await Task.Factory
                    .StartNew(async () => { await CheckForUserChangesAsync().ConfigureAwait(false); },
                        _cancellationToken).Unwrap().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error($"<{_sessionId}> - RefreshUsers", exception);
            }
        }

        /// <summary>
        /// Serves both the configuration-change path and RefreshUsers, so both reach the same
        /// configured-panel-user check.
        /// </summary>
        private async Task CheckForUserChangesAsync()
        {
            await CheckForConfiguredPanelUserChangesAsync().ConfigureAwait(false);
        }

        private async void RefreshOutputText(RefreshOutputTextCommand command)
        {
            Log.Info($"Instance {InstanceId}: RefreshOutputTextCommand");

            // Only the outer task of StartNew is awaited; UpdateEntityTextAsync reports its own
            // failures.
            await Task.Factory
                .StartNew(async () => { await UpdateOutputTextAsync().ConfigureAwait(false); },
                    _cancellationToken)
                .ConfigureAwait(false);
        }

        private async void RefreshDoorText(RefreshDoorTextCommand command)
        {
            Log.Info($"Instance {InstanceId}: RefreshDoorTextCommand");

            // The task is not unwrapped, as in RefreshOutputText. So this await ends once the
            // lambda reaches its first pending await, not when HandleDoorTextUpdate completes.
            await Task.Factory
                .StartNew(async () =>
                    {
                        await HandleDoorTextUpdate().ConfigureAwait(false);
                    },
                    _cancellationToken)
                .ConfigureAwait(false);
        }

        private async void CheckForCameraMetadataCommand(RefreshCameraMetadataCommand command)
        {
            // Passes -1 to CheckCameraMetadata. As in RefreshUsers, the unwrapped task is awaited
            // and its failure logged.
            try
            {
                await Task.Factory
                    .StartNew(async () => { await CheckCameraMetadata(-1).ConfigureAwait(false); },
                        _cancellationToken)
                    .Unwrap()
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error($"<{_sessionId}> - CheckForCameraMetadataCommand", exception);
            }
        }
    }

}
