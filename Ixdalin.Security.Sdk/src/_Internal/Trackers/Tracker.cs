/*
 * Keeps one session's last known state of areas, doors, points, outputs, cameras, panel users and
 * authority levels, and turns each new report into a changeset of added, removed and changed
 * items. The bulk Determine* methods compare a full new list with the tracked one, and most of
 * them then replace or rewrite the tracked list. The SetSingle* methods apply one event to one
 * item and add the item if it was not seen before. Every read and write of the tracked lists
 * happens under the static Locker, and the Get* methods hand out fresh lists of numbers so callers
 * can iterate them without the lock. DetermineAreaAlarmChanges merges alarm reports into the
 * tracked areas in place and recomputes each area's alarm mask.
 */
using Ixdalin.Security.SDK._Internal.Services;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using ServiceStack.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.Security.Sdk._Internal.Trackers
{
    internal class Tracker : ITracker
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(Tracker));
        /// <summary>
        /// Static, so every Tracker instance in the process shares this one lock, and calls on
        /// trackers for different sessions wait for each other. Monitor locks are re-entrant, so a
        /// method holding Locker can call another method that takes it again.
        /// </summary>
        static readonly object Locker = new object();
        /// <summary>
        /// Read once in the constructor and put at the start of log lines so interleaved output
        /// from several sessions can be told apart.
        /// </summary>
        readonly int _sessionId;
        /// <summary>
        /// Replaced by DetermineChangedAreaStates with the caller's list, but edited in place by
        /// the alarm, single-area and configured-area methods.
        /// </summary>
        List<AreaState> _lastAreaStates = new List<AreaState>();
        List<DoorState> _lastDoorStates = new List<DoorState>();
        List<PointState> _lastPointStates = new List<PointState>();
        List<OutputState> _lastOutputStates = new List<OutputState>();
        /// <summary>
        /// Configured output numbers, kept apart from _lastOutputStates. GetConfiguredOutputNumbers
        /// and the removal check in DetermineChangedOutputStates read this list, not the states.
        /// </summary>
        List<int> _lastOutputConfigs = new List<int>();
        /// <summary>
        /// Readonly and never replaced: DetermineChangedPanelUsers adds and removes entries in
        /// place, so user names set by DetermineChangedUserNames stay on the entries that survive.
        /// </summary>
        readonly List<UserSummary> _lastPanelUserSummaries = new List<UserSummary>();
        /// <summary>
        /// Camera numbers only. DetermineChangedCameraStates replaces this list with the list it is
        /// given.
        /// </summary>
        List<int> _lastCameraConfigs = new List<int>();
        /// <summary>
        /// Replaced as a whole by DetermineChangedAuthorityLevels.
        /// GetConfiguredAuthorityLevelNumbers reads only the level numbers.
        /// </summary>
        List<AuthorityLevel> _lastAuthorityLevels = new List<AuthorityLevel>();

        public Tracker(ISessionInfoProvider sessionInfoProvider)
        {
            // The id is copied once, so a later change to the provider's SessionInfo does not
            // change the prefix this tracker logs.
            _sessionId = sessionInfoProvider.SessionInfo.Id;
            LogConfiguredEntities();
        }

        void LogConfiguredEntities()
        {
            // Checked first so the joined strings are only built when debug output is on.
            if (Log.IsDebugEnabled)
            {
                lock (Locker)
                {
                    Log.Debug($"<{_sessionId}> - Area: {string.Join(",", _lastAreaStates.Select(x => x.AreaNumber))}");
                    Log.Debug($"<{_sessionId}> - Camera: {string.Join(",", _lastCameraConfigs)}");
                    Log.Debug($"<{_sessionId}> - Door: {string.Join(",", _lastDoorStates.Select(x => x.DoorNumber))}");
                    Log.Debug($"<{_sessionId}> - Output: {string.Join(",", _lastOutputStates.Select(x => x.Number))}");
                    Log.Debug($"<{_sessionId}> - Output Config: {string.Join(",", _lastOutputConfigs)}");
                    Log.Debug($"<{_sessionId}> - Point: {string.Join(",", _lastPointStates.Select(x => x.Number))}");
                }
            }
        }

        /// <summary>
        /// Prints every tracked area with its alarm mask and alarms, under Locker.
        /// </summary>
        void LogAlarmStates()
        {
            // Runs under Locker because DetermineChangedAreaStates calls it outside its own locked
            // block, and the area list and its alarm lists may change at the same time.
            lock (Locker)
            {
                foreach (AreaState areaState in _lastAreaStates)
                {
                    Log.Debug($"####### <{_sessionId}> - Area {areaState.AreaNumber}: {areaState.AlarmMask}");
                    foreach (Alarm alarm in areaState.Alarms)
                    {
                        Log.Debug($"    {alarm}");
                    }
                }
            }
        }

        #region Helper functions
        /// <summary>
        /// Removes the tracked areas that are no longer configured.
        /// </summary>
        /// <param name="configuredAreaNumbers">The new configured areas.</param>
        /// <returns>AreaStatesChangeset.</returns>
        public AreaStatesChangeset RemoveMissingConfiguredAreas(List<int> configuredAreaNumbers)
        {
            AreaStatesChangeset areaStatesChangeset = new AreaStatesChangeset();
            lock (Locker)
            {
                // GetConfiguredAreaNumbers returns a new list, so the lazy Except query below is
                // not disturbed when the loop removes items from _lastAreaStates. Example: tracked
                // 1,2,3 and configured 2,3,4 give removed [1]; area 4 is not added here.
                IEnumerable<int> removedAreas = GetConfiguredAreaNumbers().Except(configuredAreaNumbers);
                areaStatesChangeset.RemovedAreaNumbers = removedAreas.ToList();
                // removedAreas is a lazy query and is enumerated again here and in the loop; each
                // run gives the same result because it reads the copied number list, not the live
                // area list.
                Log.Info($"<{_sessionId}> - Removing areas {string.Join(",", removedAreas)} from configured areas");
                foreach (int areaNumber in removedAreas)
                {
                    // SingleOrDefault throws InvalidOperationException if the area number is
                    // tracked twice. A null result cannot occur for a number taken from the
                    // tracked list, but it is tolerated.
                    AreaState existingState = _lastAreaStates.SingleOrDefault(x => x.AreaNumber == areaNumber);
                    if (existingState != null)
                    {
                        _lastAreaStates.Remove(existingState);
                    }
                }
            }
            return areaStatesChangeset;
        }

        /// <summary>
        /// Removes the tracked points that are no longer configured.
        /// </summary>
        /// <param name="configuredPointNumbers">The new configured points.</param>
        /// <returns>PointStatesChangeset.</returns>
        public PointStatesChangeset RemoveMissingConfiguredPoints(List<int> configuredPointNumbers)
        {
            PointStatesChangeset pointStatesChangeset = new PointStatesChangeset();
            lock (Locker)
            {
                // Same pattern as RemoveMissingConfiguredAreas. The copied number list keeps the
                // lazy Except stable while matching points are removed below. Points that are
                // configured but not yet tracked are not added.
                IEnumerable<int> removedPoints = GetConfiguredPointNumbers().Except(configuredPointNumbers);
                pointStatesChangeset.RemovedPointNumbers = removedPoints.ToList();
                Log.Info($"<{_sessionId}> - Removing points {string.Join(",", removedPoints)} from configured points");
                foreach (int pointNumber in removedPoints)
                {
                    // Throws InvalidOperationException if the point number is tracked more than
                    // once.
                    PointState existingState = _lastPointStates.SingleOrDefault(x => x.Number == pointNumber);
                    if (existingState != null)
                    {
                        _lastPointStates.Remove(existingState);
                    }
                }
            }
            return pointStatesChangeset;
        }

        public List<int> GetConfiguredAreaNumbers()
        {
            lock (Locker)
            {
                // ToList builds a new list, so the caller gets a snapshot it can keep after the
                // lock is released.
                return _lastAreaStates.Select(x => x.AreaNumber).ToList();
            }
        }

        public List<int> GetConfiguredCameraNumbers()
        {
            lock (Locker)
            {
                // Copied so the caller can neither change nor observe later changes to the tracked
                // camera list.
                return new List<int>(_lastCameraConfigs);
            }
        }

        public List<int> GetConfiguredDoorNumbers()
        {
            lock (Locker)
            {
                return _lastDoorStates.Select(x => x.DoorNumber).ToList();
            }
        }

        public List<int> GetConfiguredOutputNumbers()
        {
            lock (Locker)
            {
                // Reads the configured numbers, not _lastOutputStates, so an output that is
                // configured but has no reported state is still listed.
                return new List<int>(_lastOutputConfigs);
            }
        }

        public List<int> GetConfiguredPanelUserNumbers()
        {
            lock (Locker)
            {
                // Numbers only; the user names stored on the summaries are not returned.
                return _lastPanelUserSummaries.Select(x => x.UserNumber).ToList();
            }
        }

        public List<int> GetConfiguredPointNumbers()
        {
            lock (Locker)
            {
                return _lastPointStates.Select(x => x.Number).ToList();
            }
        }

        public List<int> GetConfiguredAuthorityLevelNumbers()
        {
            // Logged before and after the locked read, so a gap between the two lines in the log
            // shows time spent waiting for Locker.
            Log.Info($"<{_sessionId}> - GetConfiguredAuthorityLevelNumbers");
            List<int> levelNumbers;
            lock (Locker)
            {
                // The list is built inside the lock and returned after the lock is released.
                levelNumbers = _lastAuthorityLevels.Select(x => x.LevelNumber).ToList();
            }
            Log.Info($"<{_sessionId}> - GetConfiguredAuthorityLevelNumbers - completed");
            return levelNumbers;
        }

        /// <summary>
        /// A point not tracked yet, as every point is on the first poll, has the status Unknown;
        /// SingleOrDefault throws when the point is tracked more than once.
        /// </summary>
        public PointStatuses GetPointStatus(int pointNumber)
        {
            lock (Locker)
            {
                return _lastPointStates.SingleOrDefault(x => x.Number == pointNumber)?.PointStatus ?? PointStatuses.Unknown;
            }
        }

        /// <summary>
        /// Determines the changed area states.
        /// </summary>
        /// <param name="newStates">The new states.</param>
        /// <returns>AreaStatesChangeset.</returns>
        public AreaStatesChangeset DetermineChangedAreaStates(List<AreaState> newStates)
        {
            // Logs every incoming area with its alarms before any comparison, only when debug
            // output is on.
            if (Log.IsDebugEnabled)
            {
                Log.Debug($"<{_sessionId}> - DetermineChangedAreaStates parameter ");
                foreach (AreaState newState in newStates)
                {
                    Log.Debug($"<{_sessionId}> - AreaState = {newState}; alarms = {string.Join(", ", newState.Alarms)}");
                }
            }

            // LogAlarmStates and GetConfiguredAreaNumbers take the lock themselves, here and in
            // the call at the end of the method.
            LogAlarmStates();
            Log.Info($"<{_sessionId}> - Determine state changes for areas {string.Join(",", newStates.Select(x => x.AreaNumber))}");
            // GetConfiguredAreaNumbers takes Locker by itself, so the old areas logged here can
            // differ from those compared below if another call changes them in between.
            Log.Info($"<{_sessionId}> - Old areas: {string.Join(",", GetConfiguredAreaNumbers())}");
            Log.Info($"<{_sessionId}> - New areas: {string.Join(",", newStates.Select(x => x.AreaNumber))}");

            AreaStatesChangeset areaStatesChangeset = new AreaStatesChangeset();

            lock (Locker)
            {
                // Except yields each removed number once. Example: tracked 1,2,3 and new 2,3,4
                // give removed [1].
                areaStatesChangeset.RemovedAreaNumbers = _lastAreaStates.Select(x => x.AreaNumber).Except(newStates.Select(x => x.AreaNumber)).ToList();
                Log.Info($"<{_sessionId}> - # of area removed: {areaStatesChangeset.RemovedAreaNumbers.Count}");

                foreach (AreaState newAreaState in newStates)
                {
                    try
                    {
                        // First throws InvalidOperationException when the area is not tracked. The
                        // catch below turns that into a new area, so each incoming area ends up
                        // either compared or listed as new.
                        AreaState currentAreaState = _lastAreaStates.First(x => x.AreaNumber == newAreaState.AreaNumber);

                        // Only readiness and arming state are compared. An area whose alarms
                        // differ but whose readiness and arming are equal adds nothing here.
                        if (currentAreaState.IsReady != newAreaState.IsReady || currentAreaState.AreaArmingState != newAreaState.AreaArmingState)
                        {
                            areaStatesChangeset.ChangedArmStates.Add(new AreaArmStateChange
                            {
                                AreaNumber = newAreaState.AreaNumber,
                                PreviousAreaArmingState = currentAreaState.AreaArmingState,
                                PreviousIsReadyToArm = currentAreaState.IsReady,
                                NewAreaArmingState = newAreaState.AreaArmingState,
                                NewIsReadyToArm = newAreaState.IsReady
                            });
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception raised in the try block, not only a missing area, lands
                        // here and lists the incoming state as a new area.
                        areaStatesChangeset.NewAreas.Add(newAreaState);
                    }
                }

                Log.Info($"<{_sessionId}> - Areas added: {areaStatesChangeset.NewAreas.Count}; new arm state: {areaStatesChangeset.ChangedArmStates.Count};"
                    + $"<{_sessionId}> - new alarm state: {areaStatesChangeset.ChangedAlarmStates.Count}");

                // Keeps the caller's list itself, with its own AreaState objects and alarm lists.
                // The previous objects and their alarms are dropped, and later in-place edits
                // change the caller's objects.
                _lastAreaStates = newStates;
            }

            // Logs the alarm state after the replacement, so the before and after dumps can be
            // compared in the log.
            LogAlarmStates();
            return areaStatesChangeset;
        }

        /// <summary>
        /// Determines the changed area alarms.
        /// </summary>
        /// <param name="areaAlarmChanges">The area alarms mutations.</param>
        /// <param name="alarmTypesRemoved">The alarm types that were cleared.</param>
        /// <returns>AreaStatesChangeset.</returns>
        public AreaStatesChangeset DetermineAreaAlarmChanges(List<AreaAlarm> areaAlarmChanges,  List<AlarmTypes> alarmTypesRemoved)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug($"<{_sessionId}> - DetermineAreaAlarmChanges parameters");
                foreach (AreaAlarm areaAlarmChange in areaAlarmChanges)
                {
                    Log.Debug(areaAlarmChange);
                }
                Log.Debug($"<{_sessionId}> - AlarmTypesRemoved: {string.Join(", ", alarmTypesRemoved)}");
            }

            AreaStatesChangeset areaStatesChangeset = new AreaStatesChangeset();
            // Holds copies of the tracked areas from before any change, which become the previous
            // alarm state of each changed area at the end.
            List<AreaState> previousAreaStates = new List<AreaState>();

            lock (Locker)
            {
                //keep a copy of the previous states
                foreach (AreaState areaState in _lastAreaStates)
                {
                    // The alarm list is copied into a new list, so the adds and removes below
                    // leave the snapshot intact; the Alarm objects themselves are shared. The
                    // scorecard that follows starts every tracked area as clean, and ToDictionary
                    // throws ArgumentException if an area number is tracked twice.
                    previousAreaStates.Add(new AreaState(areaState.AreaNumber, areaState.IsReady, areaState.AreaArmingState, areaState.AlarmMask, new List<Alarm>(areaState.Alarms)));
                }

                //init the scorecard
                Dictionary<int, bool> isAreaDirty = _lastAreaStates.Select(x => x.AreaNumber)
                    .ToDictionary(area => area, area => false);

                //first, clear out all the alarms of the removed alarm types
                foreach (AlarmTypes alarmType in  alarmTypesRemoved)
                {
                    // Every area found here came from _lastAreaStates, so its number is already a
                    // key of the scorecard. Only the areas' alarm lists are changed while the area
                    // list is enumerated.
                    foreach (AreaState areaState in _lastAreaStates.Where(x => x.Alarms.Any(alarm => alarm.AlarmType == alarmType)))
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug($"<{_sessionId}> - Remove all AlarmType '{alarmType}' from area {areaState.AreaNumber} and mark area dirty");
                        }

                        areaState.Alarms.RemoveAll(x => x.AlarmType == alarmType);
                        // An area that held an alarm of a cleared type becomes dirty, even if the
                        // report below adds an alarm of that same type back.
                        isAreaDirty[areaState.AreaNumber] = true;
                    }
                }

                //second, find the areas that are not tracked yet
                IEnumerable<int> missingAreas = areaAlarmChanges.Select(result => result.AreaNumber).Distinct()
                    .Except(_lastAreaStates.Select(x => x.AreaNumber));

                // Runs the lazy query once, before the loop below adds to _lastAreaStates, so the
                // set of missing areas is fixed. Distinct keeps an area reported by several alarms
                // from being added more than once.
                int[] areaNumbers = missingAreas as int[] ?? missingAreas.ToArray();
                Log.Info($"<{_sessionId}> - Found areas: ({areaNumbers.Length})");

                //third, add missing areas
                foreach (int newArea in areaNumbers)
                {
                    // Every reported alarm for the new area becomes an Alarm with the same type,
                    // item type and item number; duplicates in the report are kept as they are.
                    List<Alarm> alarms = new List<Alarm>(areaAlarmChanges.Where(x => x.AreaNumber == newArea)
                        .Select(result => new Alarm
                        {
                            AlarmType = result.AlarmType,
                            ItemNumber = result.ItemNumber,
                            ItemType = result.ItemType
                        }));

                    // Each distinct alarm type value n sets bit n-1. Example: types with values 1
                    // and 3 give 1 | 4 = 5. A type value of 0 gives 2^-1 = 0.5, which the cast
                    // turns into 0, so it sets no bit.
                    ushort alarmMask = alarms.Select(x => x.AlarmType).Distinct().Aggregate((ushort) 0, (current, alarm) => (ushort) (current | (ushort) Math.Pow(2, (int) alarm - 1)));

                    // The new area starts as not ready with arming state NotSet, because an alarm
                    // report carries neither value.
                    AreaState newState = new AreaState(newArea, false, AreaArmingStates.NotSet, alarmMask, alarms);
                    _lastAreaStates.Add(newState);
                    // Areas created here are reported only in NewAreas. They are not keys of the
                    // scorecard, so they never appear in ChangedAlarmStates.
                    areaStatesChangeset.NewAreas.Add(newState);
                    Log.Info($"<{_sessionId}> - Tracker added area from Alarm PIE - area: {newState.AreaNumber}");
                }
                
                LogScoreCard(isAreaDirty);

                // The keys were taken before the third step, so only areas tracked at the start go
                // through the add and remove passes below; areas created above are left as built.
                List<int> existingAreas = isAreaDirty.Keys.ToList();
                Log.Info($"<{_sessionId}> - Existing areas: {string.Join(",", existingAreas)}");
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"<{_sessionId}> - Current area alarms cache values");
                    foreach (AreaState areaState in _lastAreaStates)
                    {
                        Log.Debug($"<{_sessionId}> - Area {areaState.AreaNumber}: {string.Join(", ", areaState.Alarms)}");
                    }
                }

                //fourth, add the missing alarms
                foreach (int areaNumber in existingAreas)
                {
                    // First cannot fail here: each key came from _lastAreaStates, and nothing in
                    // this method removes areas from that list.
                    AreaState areaState = _lastAreaStates.First(x => x.AreaNumber == areaNumber);
                    
                    // A reported alarm counts as already present when an alarm with the same alarm
                    // type, item type and item number exists; then the area stays as it is for
                    // that alarm.
                    foreach (AreaAlarm alarmChange in areaAlarmChanges.Where(x => x.AreaNumber == areaNumber))
                    {
                        //if alarm exists
                        if (areaState.Alarms.Any(x => x.AlarmType == alarmChange.AlarmType && x.ItemType == alarmChange.ItemType && x.ItemNumber == alarmChange.ItemNumber))
                        {
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug($"<{_sessionId}> - No change for {alarmChange}");
                            }

                            // Skipping existing alarms keeps an unchanged report from marking the
                            // area dirty and from adding duplicate alarms.
                            continue; //don't add, no state changed
                        }

                        //doesn't exist, add it
                        Alarm newAlarm = new Alarm
                        {
                            AlarmType = alarmChange.AlarmType,
                            ItemType = alarmChange.ItemType,
                            ItemNumber = alarmChange.ItemNumber
                        };
                        // Changes the tracked list in place; the snapshot taken at the start keeps
                        // the old contents for the changeset.
                        areaState.Alarms.Add(newAlarm);
                        // An added alarm is enough to put the area into ChangedAlarmStates at the
                        // end.
                        isAreaDirty[areaNumber] = true;
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug($"<{_sessionId}> - Added new alarm {newAlarm} and set area to dirty");
                        }
                    }//alarm loop

                    Log.Debug($"<{_sessionId}> - After add missing alarms - Area {areaState.AreaNumber}: {string.Join(", ", areaState.Alarms)}");

                    //finally, remove the current alarms that are no longer reported
                    foreach (Alarm alarm in areaState.Alarms.ToList())
                    {
                        // The loop runs over a copy made with ToList, so alarms can be removed
                        // during it. An alarm is removed only when the report contains its type
                        // somewhere but not this exact alarm for this area. Example: the report
                        // has type T only for area 1; area 2's T alarms are removed, while area
                        // 2's alarms of types missing from the report stay.
                        if (areaAlarmChanges.Any(x => x.AlarmType == alarm.AlarmType) && !areaAlarmChanges.Any(x => x.AreaNumber == areaNumber && x.AlarmType == alarm.AlarmType && x.ItemType == alarm.ItemType && x.ItemNumber == alarm.ItemNumber))
                        {
                            areaState.Alarms.Remove(alarm);
                            // Removal also marks the area dirty, so areas that only lost alarms
                            // are reported too.
                            isAreaDirty[areaNumber] = true;
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug($"<{_sessionId}> - Removed alarm {alarm} from {areaNumber} and set area to dirty");
                            }
                        }
                    }//alarm loop

                    Log.Debug($"<{_sessionId}> - After remove cleared alarms - Area {areaState.AreaNumber}: {string.Join(", ", areaState.Alarms)}");
                } //areas loop

                //recompute the alarm masks
                foreach (AreaState areaState in _lastAreaStates)
                {
                    // The mask is rebuilt for every tracked area, clean or dirty, with the same
                    // bit rule as for new areas. An area with no alarms gets 0 from the seed of
                    // Aggregate.
                    areaState.AlarmMask = areaState.Alarms.Select(x => x.AlarmType).Distinct().Aggregate((ushort)0, (current, alarm) => (ushort)(current | (ushort)Math.Pow(2, (int)alarm - 1)));
                }

                // The second scorecard dump shows which areas the add and remove passes turned
                // dirty.
                LogScoreCard(isAreaDirty);

                //build the changeset results over dirty items only
                foreach (int areaNumber in isAreaDirty.Where(x => x.Value).Select(x => x.Key))
                {
                    // Only dirty areas are reported. The previous state is the copied list from
                    // the snapshot; the new state is the tracked Alarms list itself, so later
                    // alarm changes to that area also show through the returned changeset.
                    areaStatesChangeset.ChangedAlarmStates.Add(new AreaAlarmStateChange()
                    {
                        AreaNumber = areaNumber,
                        PreviousAreaAlarmState = previousAreaStates.Single(x => x.AreaNumber == areaNumber).Alarms,
                        NewAreaAlarmState = _lastAreaStates.Single(x => x.AreaNumber == areaNumber).Alarms
                    });
                    Log.Info($"<{_sessionId}> - Tracker changed area alarms from Alarm PIE - area: {areaNumber}");
                }
            } //end lock

            return areaStatesChangeset;
        }

        /// <summary>
        /// Splits the scorecard into dirty and clean area numbers for one debug line; it does
        /// nothing when debug output is off.
        /// </summary>
        private void LogScoreCard(Dictionary<int, bool> areaDirtyState)
        {
            if (Log.IsDebugEnabled)
            {
                List<int> dirty = new List<int>();
                List<int> clean = new List<int>();
                foreach (int area in areaDirtyState.Keys)
                {
                    if (areaDirtyState[area])
                    {
                        dirty.Add(area);
                    }
                    else
                    {
                        clean.Add(area);
                    }
                }
                Log.Debug($"<{_sessionId}> - Dirty Scorecard: Dirty areas{string.Join(", ", dirty)}; Clean areas{string.Join(", ", clean)}");
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Sets the state of the single area ready.
        /// </summary>
        /// <param name="areaNumber">The area number.</param>
        /// <param name="isReady">if set to <c>true</c> [is ready].</param>
        /// <returns>AreaStatesChangeset.</returns>
        public AreaStatesChangeset SetSingleAreaReadyStateChange(int areaNumber, bool isReady)
        {
            // Reports either one new area or one arm-state change, never both.
            AreaStatesChangeset areaStatesChangeset = new AreaStatesChangeset();

            lock (Locker)
            {
                // SingleOrDefault throws InvalidOperationException if the area number is tracked
                // twice.
                AreaState currentAreaState = _lastAreaStates.SingleOrDefault(x => x.AreaNumber == areaNumber);

                if (currentAreaState == null)
                {
                    // An unseen area is created with arming state NotSet and is reported only as
                    // new, without an arm-state change.
                    currentAreaState = new AreaState(areaNumber, isReady, AreaArmingStates.NotSet);
                    _lastAreaStates.Add(currentAreaState);
                    areaStatesChangeset.NewAreas.Add(currentAreaState);
                    Log.Info($"<{_sessionId}> - Added Area {areaNumber} with ready state {isReady}");
                }
                else
                {
                    Log.Info($"<{_sessionId}> - CurrentAreaState: {currentAreaState}");
                    // A separate object keeps the old values, because currentAreaState is changed
                    // in place on the next line.
                    AreaState previousAreaState = new AreaState(areaNumber, currentAreaState.IsReady, currentAreaState.AreaArmingState);
                    currentAreaState.IsReady = isReady;
                    // The change is reported even when isReady equals the old value; callers get
                    // an entry for every event.
                    areaStatesChangeset.ChangedArmStates.Add(new AreaArmStateChange
                    {
                        AreaNumber = areaNumber,
                        PreviousAreaArmingState = previousAreaState.AreaArmingState,
                        PreviousIsReadyToArm = previousAreaState.IsReady,
                        NewAreaArmingState = currentAreaState.AreaArmingState,
                        NewIsReadyToArm = currentAreaState.IsReady
                    });
                }
            }

            return areaStatesChangeset;
        }

        /// <summary>
        /// Sets the state of the single area arm.
        /// </summary>
        /// <param name="areaNumber">The area number.</param>
        /// <param name="areaArmingState">State of the area arming.</param>
        /// <returns>AreaStatesChangeset.</returns>
        public AreaStatesChangeset SetSingleAreaArmStateChange(int areaNumber, AreaArmingStates areaArmingState)
        {
            // Mirrors SetSingleAreaReadyStateChange, but sets the arming state and keeps
            // readiness.
            AreaStatesChangeset areaStatesChangeset = new AreaStatesChangeset();

            lock (Locker)
            {
                AreaState currentAreaState = _lastAreaStates.SingleOrDefault(x => x.AreaNumber == areaNumber);

                if (currentAreaState == null)
                {
                    // An unseen area starts as not ready, with the given arming state.
                    currentAreaState = new AreaState(areaNumber, false, areaArmingState);
                    _lastAreaStates.Add(currentAreaState);
                    areaStatesChangeset.NewAreas.Add(currentAreaState);
                    Log.Info($"<{_sessionId}> - Area added {areaNumber} with arm state {areaArmingState}");
                }
                else
                {
                    Log.Info($"<{_sessionId}> - CurrentAreaState: {currentAreaState}");
                    AreaState previousAreaState = new AreaState(areaNumber, currentAreaState.IsReady, currentAreaState.AreaArmingState);
                    // Only the arming state changes; readiness stays as tracked and is copied into
                    // both the previous and the new values of the change.
                    currentAreaState.AreaArmingState = areaArmingState;
                    areaStatesChangeset.ChangedArmStates.Add(new AreaArmStateChange
                    {
                        AreaNumber = areaNumber,
                        PreviousAreaArmingState = previousAreaState.AreaArmingState,
                        PreviousIsReadyToArm = previousAreaState.IsReady,
                        NewAreaArmingState = currentAreaState.AreaArmingState,
                        NewIsReadyToArm = currentAreaState.IsReady
                    });
                }
            }

            return areaStatesChangeset;
        }

        /// <summary>
        /// Sets the single door state change.
        /// </summary>
        /// <param name="doorNumber">The door number.</param>
        /// <param name="doorMode">The door mode.</param>
        /// <returns>DoorStatesChangeset.</returns>
        public DoorStatesChangeset SetSingleDoorStateChange(int doorNumber, DoorModes doorMode)
        {
            DoorStatesChangeset doorStatesChangeset = new DoorStatesChangeset();
            lock (Locker)
            {
                // Throws InvalidOperationException if the door number is tracked twice.
                DoorState currentDoorState = _lastDoorStates.SingleOrDefault(x => x.DoorNumber == doorNumber);

                if (currentDoorState == null)
                {
                    // An unseen door is tracked and reported as new, with no state change.
                    currentDoorState = new DoorState(doorNumber, doorMode);
                    _lastDoorStates.Add(currentDoorState);
                    doorStatesChangeset.NewDoors.Add(currentDoorState);
                    Log.Info($"<{_sessionId}> - Added Door {doorNumber} with mode {doorMode}");
                }
                else
                {
                    // Keeps the old mode before the tracked door is changed in place. The change
                    // is reported even if the mode stays the same.
                    DoorState previousDoorState = new DoorState(doorNumber, currentDoorState.DoorMode);
                    currentDoorState.DoorMode = doorMode;
                    doorStatesChangeset.ChangedDoorStates.Add(new DoorStateChange
                    {
                        DoorNumber = doorNumber,
                        PreviousDoorState = previousDoorState.DoorMode,
                        NewDoorState = currentDoorState.DoorMode
                    });
                }
            }

            return doorStatesChangeset;
        }

        /// <summary>
        /// Sets the single output state change.
        /// </summary>
        /// <param name="outputNumber">The output number.</param>
        /// <param name="isOn">if set to <c>true</c> [is on].</param>
        /// <returns>OutputStatesChangeset.</returns>
        public OutputStatesChangeset SetSingleOutputStateChange(int outputNumber, bool isOn)
        {
            OutputStatesChangeset outputStatesChangeset = new OutputStatesChangeset();

            lock (Locker)
            {
                // Throws InvalidOperationException if the output number is tracked twice.
                OutputState currentOutputState = _lastOutputStates.SingleOrDefault(x => x.Number == outputNumber);

                //Output configuration was changed
                if (currentOutputState == null)
                {
                    // A new output is added to both the state list and the configured numbers, so
                    // GetConfiguredOutputNumbers lists it at once.
                    currentOutputState = new OutputState(outputNumber, isOn);
                    _lastOutputStates.Add(currentOutputState);
                    _lastOutputConfigs.Add(outputNumber);
                    outputStatesChangeset.NewOutputs.Add(currentOutputState);
                    Log.Info($"<{_sessionId}> - Added Output {outputNumber} with state {isOn}");
                }
                else
                {
                    currentOutputState.IsOn = isOn;
                    // The change carries only the number and the new IsOn, not the previous value;
                    // it is added even if IsOn did not change.
                    outputStatesChangeset.ChangedOutputStates.Add(new OutputStateChange
                    {
                        Number = outputNumber,
                        IsOn = isOn
                    });
                }
            }

            return outputStatesChangeset;
        }

        /// <summary>
        /// Sets the single point status.
        /// </summary>
        /// <param name="pointNumber">The point number.</param>
        /// <param name="pointStatus">The point status.</param>
        /// <returns>PointStatesChangeset.</returns>
        public PointStatesChangeset SetSinglePointStatus(int pointNumber, PointStatuses pointStatus)
        {
            PointStatesChangeset changeset = new PointStatesChangeset();
            lock (Locker)
            {
                // FirstOrDefault, unlike the area and door lookups, does not throw when a point is
                // tracked twice; only the first match is updated.
                PointState currentPointState = _lastPointStates.FirstOrDefault(x => x.Number == pointNumber);
                if (currentPointState == null)
                {
                    // A point first seen through a status event is tracked with fault state
                    // Normal, because the event carries no fault state.
                    currentPointState = new PointState(pointNumber, PointFaultStates.Normal, pointStatus);
                    _lastPointStates.Add(currentPointState);
                    changeset.NewPoints.Add(currentPointState);
                    Log.Info($"<{_sessionId}> - Added Point {pointNumber}: {currentPointState.PointStatus}");
                }
                else
                {
                    // Only the status changes here; the fault state stays, so it appears in both
                    // the previous and the new values of the change.
                    Log.Info($"<{_sessionId}> - CurrentPointState: {currentPointState}");

                    //store changes for previous state
                    PointStatuses previousPointStatus = currentPointState.PointStatus;
                    PointFaultStates previousPointFaultState = currentPointState.PointFaultState;

                    //change current state
                    currentPointState.PointStatus = pointStatus;

                    // The change is reported even if the status is the same as before.
                    changeset.ChangedPointStates.Add(new PointStateChange
                    {
                        Number = pointNumber,
                        PreviousPointFaultState = previousPointFaultState,
                        PreviousPointStatus = previousPointStatus,
                        NewPointFaultState = currentPointState.PointFaultState,
                        NewPointStatus = pointStatus
                    });
                }
            }
            return changeset;
        }

        /// <summary>
        /// Sets the single point extended status.
        /// </summary>
        /// <param name="pointNumber">The point number.</param>
        /// <param name="pointStatus">The point status.</param>
        /// <param name="pointFaultState">The point fault state.</param>
        /// <returns>PointExtendedStatesChangeset.</returns>
        public PointExtendedStatesChangeset SetSinglePointExtendedStatus(int pointNumber, PointStatuses pointStatus, PointFaultStates pointFaultState)
        {
            PointExtendedStatesChangeset changeset = new PointExtendedStatesChangeset();
            lock (Locker)
            {
                // Same lookup as SetSinglePointStatus: the first match wins, and duplicates do not
                // throw.
                PointState currentPointState = _lastPointStates.FirstOrDefault(x => x.Number == pointNumber);
                if (currentPointState == null)
                {
                    // Unlike SetSinglePointStatus, the new point takes the fault state given by
                    // the event.
                    currentPointState = new PointState(pointNumber, pointFaultState, pointStatus);
                    _lastPointStates.Add(currentPointState);
                    changeset.NewPoints.Add(currentPointState);
                    Log.Info($"<{_sessionId}> - Added Point {pointNumber}: {currentPointState.PointStatus}");
                }
                else
                {
                    Log.Info($"<{_sessionId}> - CurrentPointState: {currentPointState}");

                    //store changes for previous state
                    PointStatuses previousPointStatus = currentPointState.PointStatus;
                    PointFaultStates previousPointFaultState = currentPointState.PointFaultState;

                    //change current state
                    currentPointState.PointStatus = pointStatus;
                    currentPointState.PointFaultState = pointFaultState;

                    // Both status and fault state are reported, with their old values saved before
                    // the in-place update.
                    changeset.ChangedPointStates.Add(new PointStateChange
                    {
                        Number = pointNumber,
                        PreviousPointFaultState = previousPointFaultState,
                        PreviousPointStatus = previousPointStatus,
                        NewPointFaultState = pointFaultState,
                        NewPointStatus = pointStatus
                    });
                }
            }
            return changeset;
        }
        #endregion

        #region Tracker functions
        /// <summary>
        /// Determines the added and removed cameras.
        /// </summary>
        /// <param name="cameras">The cameras to be checked.</param>
        /// <returns>CameraStatesChanges.</returns>
        public CameraStatesChanges DetermineChangedCameraStates(List<int> cameras)
        {
            Log.Info($"<{_sessionId}> - Determine changes for Cameras");
            CameraStatesChanges cameraStatesChanges = new CameraStatesChanges();

            lock (Locker)
            {
                // Both Except calls yield distinct numbers. Example: tracked 1,2,3 and new 2,3,4
                // give removed [1] and new [4].
                cameraStatesChanges.RemovedCameraNumbers = _lastCameraConfigs.Except(cameras).ToList();
                cameraStatesChanges.NewCameraNumbers = cameras.Except(_lastCameraConfigs).ToList();
                Log.Info($"<{_sessionId}> - # of cameras removed: {cameraStatesChanges.RemovedCameraNumbers.Count}. {cameraStatesChanges.NewCameraNumbers.Count} cameras were added.");
                // Keeps the caller's list itself, so later changes the caller makes to it show up
                // in the tracked cameras.
                _lastCameraConfigs = cameras;

            }
            return cameraStatesChanges;
        }

        /// <summary>
        /// Determines the changed door states of a list of doors.
        /// </summary>
        /// <param name="newStates">The new states.</param>
        /// <returns>DoorStatesChangeset.</returns>
        public DoorStatesChangeset DetermineChangedDoorStates(List<DoorState> newStates)
        {
            Log.Info($"<{_sessionId}> - Determine state changes for doors {string.Join(", ", newStates.Select(x => x.DoorNumber))}");
            DoorStatesChangeset doorStatesChangeset = new DoorStatesChangeset();

            lock (Locker)
            {
                // Each door missing from the new list is reported once, by number.
                doorStatesChangeset.RemovedDoorNumbers = _lastDoorStates.Select(x => x.DoorNumber).Except(newStates.Select(x => x.DoorNumber)).ToList();
                Log.Info($"<{_sessionId}> - # of doors removed: {doorStatesChangeset.RemovedDoorNumbers.Count}");

                foreach (DoorState newDoorState in newStates)
                {
                    try
                    {
                        // First throws InvalidOperationException for an untracked door, and the
                        // catch below reports it as new; as with areas, any other exception in the
                        // try block does the same.
                        DoorState currentDoorState = _lastDoorStates.First(x => x.DoorNumber == newDoorState.DoorNumber);

                        // Only DoorMode is compared; an equal mode adds nothing.
                        if (currentDoorState.DoorMode != newDoorState.DoorMode)
                        {
                            doorStatesChangeset.ChangedDoorStates.Add(new DoorStateChange
                            {
                                DoorNumber = newDoorState.DoorNumber,
                                PreviousDoorState = currentDoorState.DoorMode,
                                NewDoorState = newDoorState.DoorMode
                            });
                        }
                    }
                    catch (Exception)
                    {
                        doorStatesChangeset.NewDoors.Add(newDoorState);
                    }
                }

                Log.Info($"<{_sessionId}> - Doors added: {doorStatesChangeset.NewDoors.Count}; changed door mode: {doorStatesChangeset.ChangedDoorStates.Count}");

                // The caller's list becomes the tracked list, with no copy.
                _lastDoorStates = newStates;
            }

            return doorStatesChangeset;
        }

        /// <summary>
        /// Determines the changed output states of a given list of outputs.
        /// </summary>
        /// <param name="newConfiguredOutputs">The new configured outputs.</param>
        /// <param name="newStates">The new states.</param>
        /// <returns>OutputStatesChangeset.</returns>
        public OutputStatesChangeset DetermineChangedOutputStates(List<int> newConfiguredOutputs, List<OutputState> newStates)
        {
            Log.Info($"<{_sessionId}> - Determine state changes for Output");
            OutputStatesChangeset outputChangeset = new OutputStatesChangeset();

            lock (Locker)
            {
                // Removal is decided on the configured numbers, not on the reported states.
                outputChangeset.RemovedOutputNumbers = _lastOutputConfigs.Except(newConfiguredOutputs).ToList();

                Log.Info($"<{_sessionId}> - Removed outputs: {outputChangeset.RemovedOutputNumbers.Count}.");

                // A state counts as new when its number is configured now but was not before.
                // Example: old configs 1,2 and new configs 2,3 with states for 2 and 3 give new
                // output [3]. A newly configured number without a state adds nothing.
                outputChangeset.NewOutputs = newStates.Where(n => newConfiguredOutputs.Except(_lastOutputConfigs).Contains(n.Number)).ToList();

                // Changes are reported only for outputs configured both times that have a tracked
                // state whose IsOn differs from the new one. An output that was configured before
                // but had no tracked state is never reported as changed.
                outputChangeset.ChangedOutputStates = newStates.Where(n => newConfiguredOutputs.Intersect(_lastOutputConfigs).Contains(n.Number)
                    && _lastOutputStates.Any(l => l.Number == n.Number && l.IsOn != n.IsOn))
                    .Select(n => new OutputStateChange { Number = n.Number, IsOn = n.IsOn }).ToList();

                Log.Info($"<{_sessionId}> - Outputs added: {outputChangeset.NewOutputs.Count}; changed output mode: {outputChangeset.ChangedOutputStates.Count}");
                // Unlike the door, point and area methods, both lists are copied, so later changes
                // by the caller do not reach the tracker.
                _lastOutputStates = new List<OutputState>(newStates);
                _lastOutputConfigs = new List<int>(newConfiguredOutputs);
            }

            return outputChangeset;
        }

        /// <summary>
        /// Determines the changed panel users.
        /// </summary>
        /// <param name="newConfiguredPanelUsers">The new configured panel users.</param>
        /// <returns>PanelUserChangeset.</returns>
        public PanelUserChangeset DetermineChangedPanelUsers(List<int> newConfiguredPanelUsers)
        {
            Log.Info($"<{_sessionId}> - Determine changes for Panel Users");
            PanelUserChangeset panelUserChangeset = new PanelUserChangeset();

            lock (Locker)
            {
                // Removed users are those tracked before and missing from the new numbers, each
                // listed once.
                panelUserChangeset.RemovedPanelUserNumbers = _lastPanelUserSummaries.Select(x => x.UserNumber).Except(newConfiguredPanelUsers).ToList();
                Log.Info($"<{_sessionId}> - _lastPanelUsers: {string.Join(",", _lastPanelUserSummaries)}; newConfiguredPanelUsers: {newConfiguredPanelUsers}; Removed: {panelUserChangeset.RemovedPanelUserNumbers}");
                Log.Info($"<{_sessionId}> - Removed panel users: {panelUserChangeset.RemovedPanelUserNumbers.Count}");


                // Filters the incoming list, so new numbers keep the caller's order and any
                // duplicates. Example: tracked 1,2 and new 2,3 give new [3] and removed [1].
                panelUserChangeset.NewPanelUserSummaries = newConfiguredPanelUsers.Where(n => newConfiguredPanelUsers.Except(_lastPanelUserSummaries.Select(x => x.UserNumber)).Contains(n))
                    .Select(o => new PanelUserSummary
                    {
                        UserNumber = o
                    }).ToList();

                Log.Info($"<{_sessionId}> - Panel Users added: {panelUserChangeset.NewPanelUserSummaries.Count}; Panel Users removed: {panelUserChangeset.RemovedPanelUserNumbers.Count}");
                
                Log.Info($"<{_sessionId}> - Panel users before update: {string.Join(",", _lastPanelUserSummaries.Select(x => x.UserNumber))}");
                // Adds first, then removes. New summaries start without a user name, while
                // surviving entries keep the names they already had.
                _lastPanelUserSummaries.AddRange(panelUserChangeset.NewPanelUserSummaries.Select(x => new UserSummary { UserNumber = x.UserNumber }));
                _lastPanelUserSummaries.RemoveAll(x => panelUserChangeset.RemovedPanelUserNumbers.Contains(x.UserNumber));
                Log.Info($"<{_sessionId}> - Panel users after update: {string.Join(",", _lastPanelUserSummaries.Select(x => x.UserNumber))}");
            }
            return panelUserChangeset;
        }

        /// <summary>
        /// Determines the changed user names.
        /// </summary>
        /// <param name="userSummaries">The user summaries found on the panel.</param>
        /// <returns>PanelUserChangeset.</returns>
        public PanelUserChangeset DetermineChangedUserNames(List<UserSummary> userSummaries)
        {
            lock (Locker)
            {
                PanelUserChangeset changeset = new PanelUserChangeset();

                // Except uses UserSummary's own equality, so an incoming summary is treated as
                // changed when it equals none of the tracked ones; duplicates in the input are
                // dropped.
                List<UserSummary> changedSummaries = userSummaries.Except(_lastPanelUserSummaries).ToList();
                Log.Info($"<{_sessionId}> - DetermineChangedUserNames - summary #s = {string.Join(",", userSummaries)} changed #s = {string.Join(",", changedSummaries)}");

                // The loop body runs on thread-pool threads. The calling thread keeps holding
                // Locker until Parallel.ForEach returns, and the body itself does not take that
                // lock; it adds to the changeset under the changeset's own lock.
                Parallel.ForEach(changedSummaries, summary => 
                    {
                        // Runs on several threads that only read the tracked list. If a user
                        // number is tracked twice, SingleOrDefault throws, and Parallel.ForEach
                        // rethrows the failure as an AggregateException.
                        UserSummary existingSummary = _lastPanelUserSummaries.SingleOrDefault(x => x.UserNumber == summary.UserNumber);
                        if (existingSummary != null)
                        {
                            // Writes the name into the tracked summary, so later calls compare
                            // against it.
                            existingSummary.UserName = summary.UserName;
                        }
                        else
                        {
                            // A summary whose number is not tracked is logged as an error but is
                            // still added to the changeset below.
                            Log.Error($"<{_sessionId}> - Expected user number not found: {summary.UserNumber} - summary #s = {string.Join(",", userSummaries)} changed #s = {string.Join(",", changedSummaries)}");
                        }
                        // List.Add is not thread-safe, so the changeset object works as a lock for
                        // the parallel adds; entries arrive in no fixed order.
                        lock (changeset)
                        {
                            changeset.UpdatedUserNames.Add(new PanelUserSummary { UserNumber = summary.UserNumber, Name = summary.UserName });
                        }
                        Log.Info($"<{_sessionId}> - last");
                    }
                );

                // Returning inside the lock block releases Locker as the method exits.
                return changeset;
            }
        }

        /// <summary>
        /// Determines the changed authority levels.
        /// </summary>
        /// <param name="newAuthorityLevels">The new authority levels.</param>
        /// <returns>AuthorityLevelChangeset.</returns>
        public AuthorityLevelChangeset DetermineChangedAuthorityLevels(List<AuthorityLevel> newAuthorityLevels)
        {
            Log.Info($"<{_sessionId}> - Determine Authority Level changes");
            AuthorityLevelChangeset alChangeset = new AuthorityLevelChangeset();
            lock (Locker)
            {
                // Each level is checked on its own, so one level that fails does not stop the
                // others.
                foreach (AuthorityLevel newAuthorityLevel in newAuthorityLevels)
                {
                    try
                    {
                        Log.Info($"<{_sessionId}> - checking newAuthorityLevel: {newAuthorityLevel.LevelNumber}");

                        // FirstOrDefault returns null for a level number that is not tracked yet,
                        // and that null sends the level to NewAuthorityLevels below.
                        AuthorityLevel currentAuthorityLevel = _lastAuthorityLevels.FirstOrDefault(x => x.LevelNumber == newAuthorityLevel.LevelNumber);
                        if (Log.IsDebugEnabled)
                        {
                            // The Dumper strings are built only when debug output is on.
                            Log.Debug("Current state: " + (currentAuthorityLevel == null ? "Null" : Dumper.DumpAuthorities(currentAuthorityLevel)));
                            Log.Debug("New state:     " + Dumper.DumpAuthorities(newAuthorityLevel));
                        }

                        // Uses the != operator as defined for AuthorityLevel. A tracked level that
                        // compares unequal goes to ChangedAuthorityLevels, and an untracked one
                        // goes to NewAuthorityLevels.
                        if (currentAuthorityLevel == null || currentAuthorityLevel != newAuthorityLevel)
                        {
                            Log.Info($"<{_sessionId}> - Found new Authority Level: {newAuthorityLevel.LevelNumber}");
                            (currentAuthorityLevel == null ? alChangeset.NewAuthorityLevels : alChangeset.ChangedAuthorityLevels).Add(newAuthorityLevel);
                            Log.Info($"<{_sessionId}> - newAuthorityLevel Added: {newAuthorityLevel.LevelNumber}");
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while checking this level makes it count as new.
                        Log.Info($"<{_sessionId}> - AuthorityLevel: {newAuthorityLevel}", e);
                        Log.Info($"AuthLEVEL Exception {e.InnerException}");
                        // The level counts as new even if it was already tracked.
                        alChangeset.NewAuthorityLevels.Add(newAuthorityLevel);
                        Log.Info($"<{_sessionId}> - newAuthorityLevel Added by exception: {newAuthorityLevel.LevelNumber}");
                    }
                }
                Log.Info($"<{_sessionId}> - AuthorityLevels added: {alChangeset.NewAuthorityLevels.Count}; changed AuthorityLevels: {alChangeset.ChangedAuthorityLevels.Count}");
                // Levels missing from the new list are not reported as removed; they simply drop
                // out when the caller's list becomes the tracked list.
                _lastAuthorityLevels = newAuthorityLevels;
            }
            return alChangeset;
        }
        #endregion

        #region Keep state tracker functions
        /// <summary>
        /// Determines the changed configured areas.
        /// </summary>
        /// <param name="newConfiguredAreas">The new configured areas.</param>
        /// <returns>AreaStatesChangeset.</returns>
        public AreaStatesChangeset DetermineChangedConfiguredAreas(IList<int> newConfiguredAreas)
        {
            Log.Info($"<{_sessionId}> - DetermineChangedConfiguredAreas");
            AreaStatesChangeset areaStatesChangeset = new AreaStatesChangeset();

            lock (Locker)
            {
                // Removed areas are tracked numbers missing from the new configuration, each
                // listed once.
                areaStatesChangeset.RemovedAreaNumbers = _lastAreaStates.Select(x => x.AreaNumber).Except(newConfiguredAreas).ToList();
                Log.Info($"<{_sessionId}> - lastAreaNumbers: {string.Join(",", _lastAreaStates.Select(x => x.AreaNumber))}; newConfiguredAreas: {string.Join(",", newConfiguredAreas)}; Removed: {string.Join(",", areaStatesChangeset.RemovedAreaNumbers)}");
                Log.Info($"<{_sessionId}> - Areas removed {areaStatesChangeset.RemovedAreaNumbers.Count}");

                // New areas are built from the numbers alone, with the one-argument AreaState
                // constructor. Example: tracked 1,2 and configured 2,3 give new [3] and removed
                // [1].
                areaStatesChangeset.NewAreas = newConfiguredAreas.Where(
                    n => newConfiguredAreas.Except(_lastAreaStates.Select(x => x.AreaNumber)).Contains(n))
                    .Select(o => new AreaState(o))
                    .ToList();

                Log.Info($"<{_sessionId}> - Areas added: {areaStatesChangeset.NewAreas.Count}");
                Log.Info($"<{_sessionId}> - Areas before update: {string.Join(",", _lastAreaStates.Select(x => x.AreaNumber))}");

                // The tracked list gets its own AreaState objects, separate from those in the
                // changeset, so later in-place changes to tracked areas do not change the returned
                // ones.
                _lastAreaStates.AddRange(areaStatesChangeset.NewAreas.Select(x => new AreaState(x.AreaNumber)));
                // Existing areas that stay configured are kept as they are, with their readiness,
                // arming state and alarms.
                _lastAreaStates.RemoveAll(x => areaStatesChangeset.RemovedAreaNumbers.Contains(x.AreaNumber));

                Log.Info($"<{_sessionId}> - Areas after update: {string.Join(",", _lastAreaStates.Select(x => x.AreaNumber))}");
            }

            return areaStatesChangeset;
        }

        /// <summary>
        /// Determines the changed point states.
        /// </summary>
        /// <param name="newStates">The new states.</param>
        /// <returns>PointStatesChangeset.</returns>
        public PointStatesChangeset DetermineChangedPointStates(List<PointState> newStates)
        {
            Log.Info($"<{_sessionId}> - Determine state changes for Points");
            PointStatesChangeset pointStateChanges = new PointStatesChangeset();

            lock (Locker)
            {
                // Removed points are tracked numbers missing from the new list, each listed once.
                pointStateChanges.RemovedPointNumbers = _lastPointStates.Select(x => x.Number).Except(newStates.Select(x => x.Number)).ToList();
                Log.Info($"<{_sessionId}> {pointStateChanges.RemovedPointNumbers.Count} points were removed");

                // The body runs on thread-pool threads while the calling thread holds Locker. The
                // changeset lists are filled from several threads at once, each add under the
                // changeset's own lock (taking Locker there would wait on the calling thread).
                Parallel.ForEach(newStates, newPointState =>
                {
                    try
                    {
                        // The parallel bodies only read _lastPointStates, which nothing writes
                        // until the loop ends. First throws InvalidOperationException for an
                        // untracked point, and the catch below reports it as new.
                        PointState currentPointState = _lastPointStates.First(x => x.Number == newPointState.Number);

                        // Only the fault state is compared; a point whose status alone differs
                        // adds nothing, although both old and new statuses are included in a
                        // reported change.
                        if (currentPointState.PointFaultState != newPointState.PointFaultState)
                        {
                            lock (pointStateChanges)
                            {
                                pointStateChanges.ChangedPointStates.Add(new PointStateChange
                                {
                                    Number = newPointState.Number,
                                    PreviousPointFaultState = currentPointState.PointFaultState,
                                    PreviousPointStatus = currentPointState.PointStatus,
                                    NewPointFaultState = newPointState.PointFaultState,
                                    NewPointStatus = newPointState.PointStatus
                                });
                            }
                        }
                    }
                    catch (Exception)
                    {
                        lock (pointStateChanges)
                        {
                            // As in the catch above, any exception in the try block, not only a
                            // missing point, lists the incoming state as new.
                            pointStateChanges.NewPoints.Add(newPointState);
                        }
                    }
                });

                Log.Info($"<{_sessionId}> - Points added: {pointStateChanges.NewPoints.Count}; changed points: {pointStateChanges.ChangedPointStates.Count}");
                // The caller's list becomes the tracked list, with no copy; duplicates in it are
                // later handled by the first-match lookups of the single-point methods.
                _lastPointStates = newStates;
            }

            return pointStateChanges;
        }

        #endregion
    }
}
