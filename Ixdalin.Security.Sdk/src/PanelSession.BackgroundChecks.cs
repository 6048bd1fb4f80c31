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
            // StartNew with an async delegate returns a task of a task; Unwrap makes this await
            // end when the check completes.
            await Task.Factory.StartNew(async delegate {
                await session.CheckForAuthorityLevelChangesAsync().ConfigureAwait(false);
            }, _cancellationToken).Unwrap()
                .ConfigureAwait(false);
        }

        private async void DoRefreshAuthorityLevels()
        {
            PanelSession session = this;
            Log.Info("Instance " + session.InstanceId + ": RefreshAuthorityLevelsCommand");
            await Task.Factory.StartNew(async delegate {
                await session.CheckForAuthorityLevelChangesAsync().ConfigureAwait(false);
            }, _cancellationToken).Unwrap()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The started task is awaited to its end, so a failure inside it reaches this method.
        /// </summary>
        private async void CheckDoorStatus()
        {
            PanelSession session = this;
            await Task.Factory.StartNew(async delegate {
                await session.CheckDoorText().ConfigureAwait(false);
            }, _cancellationToken).Unwrap()
                .ConfigureAwait(false);
        }

        private async void CheckOutputStatus()
        {
            PanelSession session = this;
            await Task.Factory.StartNew(async delegate {
                await session.CheckOutputText();
            }, _cancellationToken).Unwrap()
                .ConfigureAwait(false);
        }
    }
}
