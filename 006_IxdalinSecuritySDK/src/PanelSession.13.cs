using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Interfaces;

namespace Ixdalin.Security.Sdk
{
    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        /// Async void: an exception thrown before the first await reaches no caller. The work runs
        /// as a task started under the session's cancellation token.
        /// </summary>
        private async void DoCheckForAuthorityLevelChanges()
        {
            PanelSession session = this;
            Log.Info("Instance " + session.InstanceId + ": RefreshCameraMetadataCommand");
            // StartNew with an async delegate returns a task of a task, so this await ends once
            // the inner work is started, not when the check completes.
            await Task.Factory.StartNew(async delegate {
                await session.CheckForAuthorityLevelChangesAsync().ConfigureAwait(false);
            }, _cancellationToken)
                .ConfigureAwait(false);
        }

        private async void DoRefreshAuthorityLevels()
        {
            PanelSession session = this;
            Log.Info("Instance " + session.InstanceId + ": RefreshAuthorityLevelsCommand");
            await Task.Factory.StartNew(async delegate {
                await session.CheckForAuthorityLevelChangesAsync().ConfigureAwait(false);
            }, _cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The started task is neither awaited nor kept, so a failure inside it is never observed
        /// here.
        /// </summary>
        private void CheckDoorStatus()
        {
            PanelSession session = this;
            Task.Factory.StartNew(async delegate {
                await session.CheckOutputText().ConfigureAwait(false);
            }, _cancellationToken)
                .ConfigureAwait(false);
        }

        private void CheckOutputStatus()
        {
            PanelSession session = this;
            Task.Factory.StartNew(async delegate {
                await session.CheckDoorText();
            }, _cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
