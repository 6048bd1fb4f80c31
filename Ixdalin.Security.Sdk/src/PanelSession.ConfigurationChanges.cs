using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using ServiceStack.Logging;
using Ixdalin.Cryptography.Interfaces;
using Ixdalin.FeatureBits;
using static System.String;
using PointState = Ixdalin.Security.Sdk._Internal.Dtos.PointState;

namespace Ixdalin.Security.Sdk
{
    /// <inheritdoc />
    /// <summary>
    ///     Session with an attached panel.
    /// </summary>
    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        ///     Check for changes to the configured areas.
        /// </summary>
        /// <returns></returns>
        /// <seealso cref="System.Threading.Tasks.Task" />
        private async Task CheckForConfiguredAreaChangesAsync()
        {
            // request configured areas
            var function = new RetrieveConfiguredEntitiesFunction
            {
                EntityTextType = EntityTextTypes.Area,
                TransactionId = $"AreaConf{_configuredEntityChangesTransactionNumber++}.a"
            };
            // Each call takes a new number from _configuredEntityChangesTransactionNumber, so the
            // transaction ids in the log differ per run, e.g. "AreaConf0.a" then "AreaConf1.a".
            var handler = _functionHandlerFactory.CreateNewRetrieveConfiguredEntityFunctionHandler();

            Log.Info($"[{function.TransactionId}]: Executing RetrieveConfiguredEntitiesFunction");

            var reply = await handler.HandleAsync(function).ConfigureAwait(false);

            Log.Info($"[{function.TransactionId}]: ConfiguredItemssReply (areas): {reply.ConfiguredItems.Count}");

            // A cancelled session returns before the reply's result is checked, so neither failure
            // nor change events are published for it.
            if (_cancellationToken.IsCancellationRequested)
                return;

            // On any result other than OK, the tracker is never asked for changes and the text
            // refresh is skipped, so the known areas stay as they were.
            if (reply.Command.ActionResult != ActionResults.Success)
            {
                Log.Error($"[{function.TransactionId}]: RetrieveConfiguredEntitiesFunction failed: {reply.Command.ActionResult}");
                // The operation name is built from the entity text type, so subscribers see the
                // area text type in it rather than a fixed name.
                _messageBus.Publish(new OperationFailedEvent($"RetrieveConfigured{function.EntityTextType}",
                    _sessionId, reply.Command.ActionResult.GetValueOrDefault(), reply.ToString(), ""));
                return;
            }

            Log.Info($"[{function.TransactionId}]: Configured {function.EntityTextType} succeeded");

            // The tracker compares the reply against the areas it already knows; the new and
            // removed lists below come only from that comparison.
            var changeset = _tracker.DetermineChangedConfiguredAreas(reply.ConfiguredItems);

            // ReSharper disable once AccessToModifiedClosure
            Parallel.ForEach(changeset.NewAreas, (newArea) =>
            {
                    // Events go out from several threads at once, so added areas are published in
                    // no fixed order and the message bus may be entered concurrently.
                    Log.Info($"[{function.TransactionId}]:Publishing AreaAddedEvent: Area = {newArea.AreaNumber}");

                _messageBus.Publish(new AreaAddedEvent(_sessionId, newArea.AreaNumber, newArea.AreaArmingState, newArea.IsReady, newArea.Alarms));
            });

            // ReSharper disable once AccessToModifiedClosure
            Parallel.ForEach(changeset.RemovedAreaNumbers, (removedArea) =>
            {
                    // This log line for a removed area carries the text "AreaAddedEvent", but the
                    // event published below is AreaRemovedEvent.
                    Log.Info($"[{function.TransactionId}]:Publishing AreaAddedEvent: Area = {removedArea}");

                _messageBus.Publish(new AreaRemovedEvent(_sessionId, removedArea));
            });

            // after the configured areas are determined, we have to handle the
            // texts of the areas, because we want also the texts of the new areas,
            // and this is very easy if we do it in this order.
            Log.Info($"[{function.TransactionId}]: Check for area text changes");
            // Only a cancel during the text refresh is caught here; any other exception leaves
            // this method after the add and remove events have already gone out.
            try
            {
                // The configured numbers are read from the tracker after the changeset is applied,
                // so newly added areas are part of the text request and removed ones are not.
                var textUpdateFunction = new EntitiesNeedingTextUpdateFunction(EntityTextTypes.Area)
                {
                    CachedEntityTextList = SessionInfo.ProfileMetadata.AreaText,
                    ConfiguredItems = _tracker.GetConfiguredAreaNumbers(),
                    CrcsSupported = _features.SupportsAreaTextCrcs,
                    Language = Languages.Primary
                };

                // This runs only once every add and remove event has been published, because each
                // Parallel.ForEach above returns only after its loop has finished.
                await UpdateEntityTextAsync(textUpdateFunction).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred while updating area text");
            }
        }

        /// <summary>
        ///  Check for changes to the configured panel users.
        /// </summary>
        /// <returns></returns>
        /// <seealso cref="System.Threading.Tasks.Task" />
        private async Task CheckForConfiguredPanelUserChangesAsync()
        {
            // Unlike the area check, no transaction id is set, so these log lines are keyed by
            // session id only.
            var function = new RetrieveConfiguredUsersFunction();
            var handler = _functionHandlerFactory.CreateNewRetrieveConfiguredUsersFunctionHandler();

            Log.Info($"<{_sessionId}> - Executing RetrieveConfiguredUsersFunction");
            var reply = await handler.HandleAsync(function).ConfigureAwait(false);

            if (_cancellationToken.IsCancellationRequested)
                return;

            // When the panel reports a failure, the known users and their names stay unchanged and
            // a single OperationFailedEvent is published.
            if (reply.Command.ActionResult != ActionResults.Success)
            {
                Log.Error($"<{_sessionId}> - RetrieveConfiguredUsersFunction failed: {reply.Command.ActionResult}");
                _messageBus.Publish(new OperationFailedEvent("UpdatePanelUsers", _sessionId, reply.Command.ActionResult.GetValueOrDefault(), reply.ToString(), ""));
                return;
            }

            Log.Info($"<{_sessionId}> - CheckForUserChangesAsync - Configured Users succeeded");
            Log.Info($"<{_sessionId}> - ConfiguredUsersReply: {reply.NewConfiguredPanelUsers.Count}");

            var changeset = _tracker.DetermineChangedPanelUsers(reply.NewConfiguredPanelUsers);

            // New users are published together as one event, and only when at least one exists;
            // each removed user gets an event of its own.
            if (changeset.NewPanelUserSummaries.Any())
            {
                _messageBus.Publish(new PanelUsersAddedEvent(_sessionId, changeset.NewPanelUserSummaries));
            }

            // ReSharper disable once AccessToModifiedClosure
            Parallel.ForEach(changeset.RemovedPanelUserNumbers, removedPanelUserNumber =>
            {
                _messageBus.Publish(new PanelUserDeletedEvent(_sessionId, removedPanelUserNumber));
            });

            Log.Info($"<{_sessionId}> - Retrieve user names");

            // after the configured users are determined, we have to handle the
            // texts of the users, because we want also the texts of the new
            // users, and this is very easy if we do it in this order.
            try
            {
                // The user numbers are read after the tracker has applied the changeset, so names
                // are also fetched for the users added just above.
                var userFunction = new RetrieveUserNamesFunction
                {
                    CachedEntityTextList = SessionInfo.ProfileMetadata.PanelUserText,
                    ConfiguredUserNumbers = _tracker.GetConfiguredPanelUserNumbers(),
                    CrcsSupported = _features.SupportsUserTextCrcs
                };

                await RetrieveUserNamesAsync(userFunction).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"<{_sessionId}> - Cancel occurred while updating user names");
            }
        }

        /// <summary>
        /// Check to see if any changes of user names have happened.
        /// </summary>
        /// <returns></returns>
        /// <seealso cref="System.Threading.Tasks.Task" />
        private async Task RetrieveUserNamesAsync(RetrieveUserNamesFunction userFunction)
        {
            // The reply's result is not checked here; whatever summaries come back are handed to
            // the tracker as they are.
            var reply = await _functionHandlerFactory.CreateNewRetrieveUserNamesFunctionHandler().HandleAsync(userFunction).ConfigureAwait(false);
            var changeSet = _tracker.DetermineChangedUserNames(reply.UserSummaries);
            Log.Info($"<{_sessionId}> - User names changed count: {changeSet.UpdatedUserNames.Count}");
            // A null entry in the updated list is logged and skipped in this loop only.
            for (int i = 0; i < changeSet.UpdatedUserNames.Count; i++)
            {
                Log.Info($"i = {i}");
                Log.Info($"<{_sessionId}> - User names changed count: {changeSet.UpdatedUserNames.Count}");
                Log.Info($"<{_sessionId}> - change set.UpdatedUserNames[{i}] == null: {changeSet.UpdatedUserNames[i] == null}");
                if (changeSet.UpdatedUserNames[i] != null)
                    Log.Info($"{i} - {changeSet.UpdatedUserNames[i].UserNumber} - {changeSet.UpdatedUserNames[i].Name}");
            }
            // This projection and the publish loop below do not skip null entries the way the loop
            // above does.
            Log.Info($"<{_sessionId}> - Updated user names: {Join(",", changeSet.UpdatedUserNames.Select(x => x.UserNumber))}");
            // One event per changed name, published from parallel threads in no fixed order.
            Parallel.ForEach(changeSet.UpdatedUserNames, (PanelUserSummary change) =>
            {
                Log.Info($"<{_sessionId}> - Sending PanelUserUpdatedEvent for {change}");
                _messageBus.Publish(new PanelUserUpdatedEvent(_sessionId, change));
            });
        }

        /// <summary>
        /// Raises the panel user deleted.
        /// </summary>
        /// <param name="removedPanelUserNumber">The removed panel user number.</param>
        private void RaisePanelUserDeleted(int removedPanelUserNumber)
        {
            _messageBus.Publish(new PanelUserDeletedEvent(_sessionId, removedPanelUserNumber));
        }

        /// <summary>
        /// Raises the authority level changed.
        /// </summary>
        /// <param name="change">The change.</param>
        private void RaiseAuthorityLevelChanged(AuthorityLevel change)
        {
            Log.Info($"<{_sessionId}> - Raising AuthorityLevelChanged: {change}");
            _messageBus.Publish(new AuthorityLevelChangedEvent(_sessionId, change));
        }

        /// <summary>
        /// Raises the authority level added.
        /// </summary>
        /// <param name="newLevel">The new level.</param>
        private void RaiseAuthorityLevelAdded(AuthorityLevel newLevel)
        {
            _messageBus.Publish(new AuthorityLevelAddedEvent(_sessionId, newLevel));
        }

        /// <summary>
        /// Called when area for point is determined.
        /// </summary>
        /// <param name="areaForPoint">The area for point.</param>
        private void OnAreaForPointDetermined(AreaForPoint areaForPoint)
        {
            // The lookup takes Locker too, as areas are handled in parallel and another call may
            // be adding to the shared list; the lock is taken again around the add and the update.
            PointArea currentPointAreaMapping;
            lock (Locker)
                currentPointAreaMapping =
                    SessionInfo.ProfileMetadata.PointAreaList.FirstOrDefault(
                        x => x.PointNumber == areaForPoint.PointNumber);

            // A point with no mapping yet counts as a change, and so does one whose area differs;
            // a point already in the same area publishes nothing.
            if ((currentPointAreaMapping == null) || (currentPointAreaMapping.AreaNumber != areaForPoint.AreaNumber))
            {
                // The event is published before the stored mapping changes, so a subscriber that
                // reads PointAreaList at once still sees the old area.
                Log.Info($"Found change for point {areaForPoint.PointNumber}");
                // publish the change
                _messageBus.Publish(new PointAreaChangedEvent(_sessionId, areaForPoint.PointNumber,
                    currentPointAreaMapping?.AreaNumber ?? 0, areaForPoint.AreaNumber));

                // make the change
                if (currentPointAreaMapping == null)
                {
                    lock (Locker)
                    {
                        // Two concurrent calls for the same unmapped point can both see null and
                        // each add an entry.
                        SessionInfo.ProfileMetadata.PointAreaList.Add(new PointArea
                        {
                            PointNumber = areaForPoint.PointNumber,
                            AreaNumber = areaForPoint.AreaNumber
                        });

                    }
                    Log.Info($"<{_sessionId}> - Added point {areaForPoint.PointNumber} in area {areaForPoint.AreaNumber}");
                }
                else
                {
                    lock (Locker)
                    {
                        currentPointAreaMapping.AreaNumber = areaForPoint.AreaNumber;
                    }
                    Log.Info($"<{_sessionId}> - Updated point {areaForPoint.PointNumber} to area {areaForPoint.AreaNumber}");
                }
            }
        }
    }
}
