/*
 * Turns batches of panel-initiated event groups, whose entries are raw byte arrays, into updates
 * of tracked panel state and into events published on the message bus. Each group is dispatched on
 * its numeric type id. Most types are first filtered against the session's requested events, then
 * decoded from big-endian byte fields and handed to the tracker. The tracker's change set decides
 * which changed-state or added events go out. Every log line and every event carries the session
 * id that the constructor captures. A private helper also builds authority levels whose
 * permissions grow with the level number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Messages;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Messages;
using ServiceStack.Logging;
using Ixdalin.Security.Sdk._Internal.AutoMapping;

namespace Ixdalin.Security.Sdk._Internal.Services
{
    /// <summary>
    /// Stateless apart from what the constructor captures, so every call decodes its own groups and
    /// relies on the tracker to remember the previous panel state.
    /// </summary>
    internal class EventGroupProcessor : IEventGroupProcessor
    {
        #region Fields

        /// <summary>
        /// Holds the last known state of areas, points, outputs and doors; each Set… or Determine…
        /// call compares new values against it and returns what changed or appeared.
        /// </summary>
        private readonly ITracker _tracker;
        private readonly IMessageBus _messageBus;
        private readonly IFunctionHandlerFactory _functionHandlerFactory;
        /// <summary>
        /// Read once from the session info at construction; later changes to that session info do
        /// not reach this value.
        /// </summary>
        private readonly int _sessionId;
        /// <summary>
        /// Each filtered case checks this list before decoding anything, so a panel event type that
        /// is absent from it suppresses the whole group.
        /// </summary>
        private List<RequestedEvent> _requestedEvents;
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Services.EventGroupProcessor");



        #endregion

        #region Constructor

        /// <summary>
        /// Reads SessionInfo.Id immediately, so the session info must already be populated when the
        /// processor is constructed.
        /// </summary>
        public EventGroupProcessor(ITracker tracker, IMessageBus messageBus, ISessionInfoProvider sessionInfoProvider, IFunctionHandlerFactory functionHandlerFactory)
        {
            _tracker = tracker;
            _messageBus = messageBus;
            _functionHandlerFactory = functionHandlerFactory;
            _sessionId = sessionInfoProvider.SessionInfo.Id;
            _requestedEvents = sessionInfoProvider.RequestedEvents;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles groups strictly in list order and awaits each alarm-memory lookup before moving
        /// on, so events leave the bus in the same order the panel reported them; an unknown type
        /// id is only logged.
        /// </summary>
        public async Task ProcessPanelInitiatedEventGroupsAsync(List<PanelInitiatedEventGroup> eventGroups)
        {
            foreach (var eventGroup in eventGroups)
            {
                // The type id alone chooses the decoding: the same three leading bytes mean an
                // area in types 4 and 5, an output in 6, a point in 7 and 12, and a door in 8.
                var pieType = eventGroup.PanelInitiatedEventType.Id; 
                
                switch (pieType)
                {
                    case 1:
                        Log.Info($"<{_sessionId}> - Processing PIE 1 (Alarm Memory Summary changes");
                        // All returns true on an empty list, so with no requested events every
                        // filtered case is skipped; break here leaves only the switch, and the
                        // loop moves on to the next group.
                        if (_requestedEvents.All(x => x.PanelEvent != PanelEvents.AreaAndPointStateChanges)) break;
                        // One handler is created per group and reused for every alarm type in it.
                        var functionHandler = _functionHandlerFactory.CreateNewRetrieveAlarmMemoryDetailFunctionHandler();
                        var areaAlarms = new List<AreaAlarm>();
                        var alarmTypes = new List<AlarmTypes>();
                        foreach (var entry in eventGroup.Entries)
                        {
                            var alarmType = (AlarmTypes)entry[0];
                            // The count is a big-endian 16-bit value from bytes 1 and 2; for
                            // example bytes 0x01 and 0x2C give 1 * 256 + 44 = 300.
                            var alarmCount = ((entry[1] * 256 + entry[2]));
                            List<AlarmMemoryDetail> alarmEventDetails = new List<AlarmMemoryDetail>();
                            // Details are fetched only for alarm types that still have entries; a
                            // zero count skips the panel round trip and leaves the detail list
                            // empty.
                            if (alarmCount > 0)
                            {


                                // The alarm type from the entry selects which memory the panel
                                // reports; the reply's detail rows are converted into per-area
                                // alarms for the tracker comparison below.
                                var function = new RetrieveAlarmMemoryDetailFunction {AlarmType = alarmType, TransactionId = "PIE1" };
                                var alarmMemoryDetailReply = await functionHandler.HandleAsync(function).ConfigureAwait(false);
                                alarmEventDetails = alarmMemoryDetailReply.AlarmEventDetails;
                                areaAlarms.AddRange(alarmEventDetails.Select(x=>new AreaAlarm(x.AreaNumber, alarmType,x.ItemType, x.ItemNumber)));
                            }
                            else
                            {
                                // Zero-count types are collected separately so the tracker
                                // receives them apart from the area alarms when it compares
                                // states.
                                alarmTypes.Add(alarmType);
                            }
                            Log.Info($"<{_sessionId}> - Publishing Alarm Memory Detail for {alarmType} count: {alarmEventDetails.Count}");

                            if (Log.IsDebugEnabled)
                                Log.Debug($"<{_sessionId}> - - AlarmDetails: {String.Join(", ", alarmEventDetails.Select(x => x.AreaNumber.ToString() + ": " + x.ItemNumber.ToString()))}");
                            // Published for every entry, including zero-count ones, which then
                            // carry an empty detail list.
                            _messageBus.Publish(new AlarmMemoryChangedEvent(_sessionId, alarmType, alarmEventDetails));


                        }
                        // Compares only after every entry has been read, so one comparison covers
                        // all alarm types in the group rather than one per entry.
                        var diff = _tracker.DetermineAreaAlarmChanges(areaAlarms, alarmTypes);
                        foreach (var change in diff.ChangedAlarmStates)
                        {
                            Log.Info($"<{_sessionId}> - Received area state changed: {change}");
                            _messageBus.Publish(new AreaAlarmStateEvent(_sessionId, change.AreaNumber, change.PreviousAreaAlarmState, change.NewAreaAlarmState));
                            Log.Info($"<{_sessionId}> - PIE: AreaAlarmStateChanged event raised: number={change.AreaNumber}");
                        }
                        // Areas the tracker had not seen before get an added event rather than a
                        // state-changed event.
                        foreach (var change in diff.NewAreas)
                        {
                            Log.Info($"<{_sessionId}> - Ready to publish AreaAddedEvent for area {change.AreaNumber} with arm state: {change.AreaArmingState}");
                            _messageBus.Publish(new AreaAddedEvent(_sessionId, change.AreaNumber, change.AreaArmingState, change.IsReady, change.Alarms));
                            Log.Info($"<{_sessionId}> - AreaAddedEvent published for point {change.AreaNumber} with arm state: {change.AreaArmingState}");
                        }

                        break;
                    case 2:
                        Log.Info($"<{_sessionId}> - Processing PIE 2 (Live Event Log");
                        // Unlike the other filtered cases, this one is governed by the event log
                        // request, not by area and point state changes.
                        if (_requestedEvents.All(x => x.PanelEvent != PanelEvents.EventLogEntries)) break;
                        foreach (var entry in eventGroup.Entries)
                        {
                            // A usable record needs at least the 25-byte fixed header; anything
                            // shorter would make the fixed-offset reads below run past the end.
                            if (entry == null || entry.Length < 25)
                            {
                                Log.Warn($"<{_sessionId}> - Skipping Live Event Log entry of length {entry?.Length ?? 0}");
                                continue;
                            }
                            var eventMessage = new EventLogMessageEvent(_sessionId);
                            // Event id, area number and the three parameters are all big-endian
                            // 16-bit pairs at bytes 4 through 13.
                            eventMessage.EventId = (entry[4] * 256 + entry[5]);
                            // Four big-endian bytes; bytes 0, 0, 1, 2 give 258. With a top byte of
                            // 128 or more, the int product wraps negative in the default unchecked
                            // context.
                            eventMessage.EventLogNumber = entry[0] * 256 * 256 * 256 + entry[1] * 256 * 256 + entry[2] * 256 + entry[3];
                            eventMessage.AreaNumber = (entry[6] * 256 + entry[7]);
                            eventMessage.Param1 = (entry[8] * 256 + entry[9]);
                            eventMessage.Param2 = (entry[10] * 256 + entry[11]);
                            eventMessage.Param3 = (entry[12] * 256 + entry[13]);
                            // Bytes 14 to 17 hold the timestamp and go through the ToDateTime
                            // extension.
                            eventMessage.TimeStamp = entry.Skip(14).Take(4).ToArray().ToDateTime();
                            // Bytes 18 to 21 are read as text; byte 22 is not read by this
                            // decoder.
                            eventMessage.ContactId = Encoding.UTF8.GetString(entry, 18, 4);
                            // The declared text length in bytes 23 and 24 is capped by what the
                            // entry actually holds: a declared 40 in a 50-byte entry yields
                            // min(40, 25) = 25 bytes.
                            var messageSize = Math.Min(entry[23] * 256 + entry[24], entry.Length - 25);
                            eventMessage.LogMessage = Encoding.UTF8.GetString(entry, 25, messageSize);

                            Log.Info($"<{_sessionId}> - Publishing Live Event Log: [{eventMessage.TimeStamp}]  {eventMessage.EventLogNumber} {eventMessage.LogMessage}");
                            _messageBus.Publish(eventMessage);
                        }

                        break;
                    case 3:
                        Log.Info($"<{_sessionId}> - Processing PIE 3 (Configuration Changed");
                        // A configuration change is forwarded for every session, with no
                        // requested-event filter and without reading the entries.
                        _messageBus.Publish(new ConfigurationChangedWhisper(_sessionId));
                        break;
                    case 4:
                        Log.Info($"<{_sessionId}> - Processing PIE 4 (Area Arm state changes");
                        // Types 4, 5 and 7 share the area and point filter; each entry needs at
                        // least three bytes, read before the try, so a short entry throws out of
                        // the whole method.
                        if (_requestedEvents.All(x => x.PanelEvent != PanelEvents.AreaAndPointStateChanges)) break;
                        foreach (var entry in eventGroup.Entries)
                        {
                            // Area number is big-endian in bytes 0 and 1, and byte 2 is cast
                            // directly to the arming-state enum, so unknown values pass through as
                            // unnamed enum numbers.
                            var areaNumber = entry[0] * 256 + entry[1];
                            var state = (AreaArmingStates)entry[2];
                            Log.Info($"<{_sessionId}> - Setting area {areaNumber} arm state {state}");

                            if(!_requestedEvents.All(x => x.PanelEvent != PanelEvents.AreaAndPointStateChanges))
                            {
                                try
                                {
                                    // The try wraps only the tracker and publish steps, so a
                                    // failure for one area is logged and the next entry is still
                                    // processed.
                                    var changes = _tracker.SetSingleAreaArmStateChange(areaNumber, state);
                                    if (changes.ChangedArmStates.Any())
                                    {
                                        // Only the first change is published, since a single-area
                                        // update is expected to yield at most one entry.
                                        var change = changes.ChangedArmStates.First();
                                        Log.Info($"<{_sessionId}> - Received area state changed: {change}");
                                        _messageBus.Publish(new AreaArmStateEvent(_sessionId, change.AreaNumber, change.PreviousAreaArmingState, change.PreviousIsReadyToArm, change.NewAreaArmingState, change.NewIsReadyToArm));
                                        Log.Info($"<{_sessionId}> - PIE: AreaArmStateChanged event raised: number={areaNumber}; arm state={state}");
                                    }
                                    if (changes.NewAreas.Any())
                                    {
                                        var newArea = changes.NewAreas.First();
                                        Log.Info($"<{_sessionId}> - Ready to publish AreaAddedEvent for point {newArea.AreaNumber} with arm state: {newArea.AreaArmingState}");
                                        // The area number decoded from the entry is sent rather
                                        // than the one on the new-area record.
                                        _messageBus.Publish(new AreaAddedEvent(_sessionId, areaNumber, newArea.AreaArmingState, newArea.IsReady, newArea.Alarms));
                                        Log.Info($"<{_sessionId}> - AreaAddedEvent published for point {newArea.AreaNumber} with arm state: {newArea.AreaArmingState}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error($"<{_sessionId}> - Processing PIE Area {areaNumber} Arm state", ex);
                                }
                            }
                        }
                        break;
                    case 5:
                        Log.Info($"<{_sessionId}> - Processing PIE 5 (Area Ready state changes");
                        if (_requestedEvents.All(x => x.PanelEvent != PanelEvents.AreaAndPointStateChanges)) break;
                        foreach (var entry in eventGroup.Entries)
                        {
                            var areaNumber = entry[0] * 256 + entry[1];
                            // Any nonzero byte counts as ready.
                            var ready = entry[2] != 0;
                            Log.Info($"<{_sessionId}> - Setting area {areaNumber} IsReady to {ready}");

                            try
                            {
                                // A ready-state change is reported through the same arm-state
                                // event as type 4, which carries both previous and new ready
                                // flags.
                                var changes = _tracker.SetSingleAreaReadyStateChange(areaNumber, ready);
                                if (changes.ChangedArmStates.Any())
                                {
                                    var change = changes.ChangedArmStates.First();
                                    Log.Info($"<{_sessionId}> - Received area state changed: {change}");
                                    _messageBus.Publish(new AreaArmStateEvent(_sessionId, change.AreaNumber, change.PreviousAreaArmingState, change.PreviousIsReadyToArm, change.NewAreaArmingState, change.NewIsReadyToArm));
                                    Log.Info($"<{_sessionId}> - PIE: AreaArmStateChanged event raised: number={areaNumber}; is ready={ready}");
                                }
                                if (changes.NewAreas.Any())
                                {
                                    var newArea = changes.NewAreas.First();
                                    Log.Info($"<{_sessionId}> - Ready to publish AreaAddedEvent for point {newArea.AreaNumber} with IsReady: {newArea.IsReady}");
                                    _messageBus.Publish(new AreaAddedEvent(_sessionId, areaNumber, newArea.AreaArmingState, newArea.IsReady, newArea.Alarms));
                                    Log.Info($"<{_sessionId}> - AreaAddedEvent published for point {newArea.AreaNumber} with IsReady: {newArea.IsReady}");
                                }

                            }
                            catch (Exception ex)
                            {
                                Log.Error($"<{_sessionId}> - Processing PIE Area {areaNumber} Ready state", ex);
                            }
                        }
                        break;
                    case 6:
                        Log.Info($"<{_sessionId}> - Processing PIE 6 (Output state changes");
                        // Output entries follow the same three-byte layout; any nonzero state byte
                        // means on.
                        if (_requestedEvents.All(x => x.PanelEvent != PanelEvents.OutputStateChanges)) break;
                        foreach (var entry in eventGroup.Entries)
                        {
                            var outputNumber = entry[0] * 256 + entry[1];
                            var state = entry[2] != 0;
                            Log.Info($"<{_sessionId}> - Setting output {outputNumber} to {state}");

                            try
                            {
                                // Both counts are logged before publishing, which shows whether an
                                // entry produced a change, a new output or neither.
                                var stateChanges = _tracker.SetSingleOutputStateChange(outputNumber, state);
                                Log.Info($"<{_sessionId}> - Returned from SetSingleOutputStateChange; Counts, new: {stateChanges.NewOutputs.Count}; changed: {stateChanges.ChangedOutputStates.Count}");
                                if (stateChanges.ChangedOutputStates.Any())
                                {
                                    var change = stateChanges.ChangedOutputStates.First();
                                    Log.Info($"<{_sessionId}> - Received output state change: {change}");
                                    // The event carries the decoded output number and state from
                                    // the entry, not values taken from the change record.
                                    _messageBus.Publish(new OutputStateChangedEvent(_sessionId, outputNumber, state));
                                    Log.Info($"PIE: <{_sessionId}> - OutputStateChanged event raised: number={outputNumber}; IsOn={state}");
                                }
                                if (stateChanges.NewOutputs.Any())
                                {
                                    var newOutput = stateChanges.NewOutputs.First();
                                    _messageBus.Publish(new OutputAddedEvent(_sessionId, outputNumber, newOutput.IsOn));
                                    Log.Info($"PIE: <{_sessionId}> - OutputAddedEvent published for output {newOutput.Number} with Status: {newOutput.IsOn}");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"<{_sessionId}> - Processing PIE Output {outputNumber} state", ex);
                            }
                        }
                        break;
                    case 7:
                        Log.Info($"<{_sessionId}> - Processing PIE 7 (Point state changes");
                        if (_requestedEvents.All(x => x.PanelEvent != PanelEvents.AreaAndPointStateChanges)) break;
                        foreach (var entry in eventGroup.Entries)
                        {
                            // Byte 2 is cast straight to the point-status enum; fault state is not
                            // in this entry and comes from the tracker's change record.
                            var pointNumber = entry[0] * 256 + entry[1];
                            var pointStatus = (PointStatuses)entry[2];
                            Log.Info($"<{_sessionId}> - Setting point {pointNumber} to {pointStatus}");

                            try
                            {
                                // Returns changed and newly seen points; a repeated identical
                                // status should produce neither, so nothing is published.
                                var stateChanges = _tracker.SetSinglePointStatus(pointNumber, pointStatus);
                                Log.Info($"<{_sessionId}> - Returned from SetSinglePointStateChange; Counts, new: {stateChanges.NewPoints.Count}; changed: {stateChanges.ChangedPointStates.Count}");
                                if (stateChanges.ChangedPointStates.Any())
                                {
                                    var change = stateChanges.ChangedPointStates.First();
                                    Log.Info($"PIE: <{_sessionId}> - Received point state changed: {change}");
                                    var pointStateChangedEvent = new PointStateChangedEvent(_sessionId, pointNumber, change.PreviousPointFaultState, change.PreviousPointStatus, change.NewPointFaultState, change.NewPointStatus);
                                    _messageBus.Publish(pointStateChangedEvent);
                                    Log.Info($"PIE: <{_sessionId}> - PointStateChangedEvent published: {pointStateChangedEvent}");
                                }
                                if (stateChanges.NewPoints.Any())
                                {
                                    var newPoint = stateChanges.NewPoints.First();
                                    Log.Info($"<{_sessionId}> - Ready to publish PointAddedEvent for point {newPoint.Number} with Status: {newPoint.PointStatus}");
                                    _messageBus.Publish(new PointAddedEvent(_sessionId, pointNumber, newPoint.PointFaultState, newPoint.PointStatus));
                                    Log.Info($"PIE: <{_sessionId}> - PointAddedEvent published for point {newPoint.Number} with Status: {newPoint.PointStatus}");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"<{_sessionId}> - Processing PIE Point {pointNumber} state", ex);
                            }
                        }
                        break;
                    case 8:
                        Log.Info($"<{_sessionId}> - Processing PIE 8 (Door state changes");
                        if (_requestedEvents.All(x => x.PanelEvent != PanelEvents.DoorStateChanges)) break;
                        foreach (var entry in eventGroup.Entries)
                        {
                            var doorNumber = entry[0] * 256 + entry[1];
                            var state = entry[2].ToDoorMode();
                            Log.Info($"<{_sessionId}> - Setting door {doorNumber} to {state}");

                            try
                            {
                                // Same pattern as outputs and points: publish a state-changed
                                // event for a known door, an added event for one the tracker has
                                // not seen.
                                var stateChanges = _tracker.SetSingleDoorStateChange(doorNumber, state);
                                if (stateChanges.ChangedDoorStates.Any())
                                {
                                    var change = stateChanges.ChangedDoorStates.First();
                                    Log.Info($"<{_sessionId}> - Received door state change: {change}");
                                    var doorStateChangedEvent = new DoorStateChangedEvent(_sessionId, doorNumber, change.PreviousDoorState, change.NewDoorState);
                                    _messageBus.Publish(doorStateChangedEvent);
                                    Log.Info($"PIE: <{_sessionId}> - DoorStateChangeEvent published: {doorStateChangedEvent}");
                                }
                                if (stateChanges.NewDoors.Any())
                                {
                                    var newDoor = stateChanges.NewDoors.First();
                                    _messageBus.Publish(new DoorAddedEvent(_sessionId, doorNumber, newDoor.DoorMode));
                                    Log.Info($"PIE: <{_sessionId}> - DoorAddedEvent for door {doorNumber} with doorMode {newDoor.DoorMode}");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"<{_sessionId}> - Processing PIE Door {doorNumber} state", ex);
                            }
                        }
                        break;
                    
                        case 12:
                            Log.Info($"<{_sessionId}> - Processing PIE 12 (Point extended state changes");
                            // No requested-event check applies here, so extended point data is
                            // processed whenever this group arrives; entries need at least ten
                            // bytes, and bytes 7 and 8 are not read.
                            foreach (var entry in eventGroup.Entries)
                            {
                                var pointNumber = entry[0] * 256 + entry[1];
                                var pointStatus = (PointStatuses)entry[2];
                                var areaNumber = entry[3] * 256 + entry[4];
                                bool isBypassable = entry[5] != 0;
                                int pointCode = entry[6];
                                bool isFaulted = pointStatus != PointStatuses.Normal;
                                // Either of the two low bits of byte 9 marks the point as
                                // bypassed; for example 0x02 & 3 = 2 counts, while 0x04 & 3 = 0
                                // does not.
                                bool isBypassed = (entry[9] & (1 | 2)) != 0;
                                // Bypass outranks fault, so a bypassed point in a non-normal
                                // status still reports Bypassed; Faulted means any status other
                                // than Normal.
                                var pointFaultState = isBypassed
                                    ? PointFaultStates.Bypassed
                                    : (isFaulted
                                        ? PointFaultStates.Faulted
                                        : PointFaultStates.Normal);

                                Log.Info($"<{_sessionId}> - Setting point {pointNumber} to {pointStatus}; bypassable:{isBypassable}; bypassed: {isBypassed}; faulted: {isFaulted}; area:{areaNumber}; pointCode:{pointCode}; logicalState:{pointFaultState}");

                                try
                                {
                                    // Unlike type 7, the fault state computed here goes to the
                                    // tracker alongside the status.
                                    var stateChanges = _tracker.SetSinglePointExtendedStatus(pointNumber, pointStatus, pointFaultState);
                                    Log.Info($"<{_sessionId}> - Returned from SetSinglePointStateChange; Counts, new: {stateChanges.NewPoints.Count}; changed: {stateChanges.ChangedPointStates.Count}");
                                    if (stateChanges.ChangedPointStates.Any())
                                    {
                                        var change = stateChanges.ChangedPointStates.First();
                                        Log.Info($"PIE: <{_sessionId}> - Received point state changed: {change}");
                                        var pointStateChangedEvent = new PointStateChangedEvent(_sessionId, pointNumber, change.PreviousPointFaultState, change.PreviousPointStatus, change.NewPointFaultState, change.NewPointStatus);
                                        _messageBus.Publish(pointStateChangedEvent);
                                        Log.Info($"PIE: <{_sessionId}> - PointStateChangedEvent published: {pointStateChangedEvent}");
                                    }
                                    if (stateChanges.NewPoints.Any())
                                    {
                                        var newPoint = stateChanges.NewPoints.First();
                                        Log.Info($"<{_sessionId}> - Ready to publish PointAddedEvent for point {newPoint.Number} with Status: {newPoint.PointStatus}");
                                        _messageBus.Publish(new PointAddedEvent(_sessionId, pointNumber, newPoint.PointFaultState, newPoint.PointStatus));
                                        Log.Info($"PIE: <{_sessionId}> - PointAddedEvent published for point {newPoint.Number} with Status: {newPoint.PointStatus}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error($"<{_sessionId}> - Processing PIE Point {pointNumber} state", ex);
                                }
                            }
                            break;
                        default:
                        // Unhandled type ids are logged with both id and name and otherwise
                        // ignored.
                        Log.Info($"<{_sessionId}> - Not processing PIE code {eventGroup.PanelInitiatedEventType.Id} ({eventGroup.PanelInitiatedEventType.Name})");
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a level named "Level n" whose permissions accumulate: each threshold the number
        /// exceeds switches on one more flag.
        /// </summary>
        private Sdk.Dtos.AuthorityLevel MakeAuthorityLevel(int levelNumber)
        {
            var authLevel = new Sdk.Dtos.AuthorityLevel
            {
                Name = string.Format("Level {0}", levelNumber),
                LevelNumber = levelNumber
            };
            var rnd = new Random();

            // Level 3, for example, passes the first three checks and gets AddUser, AllOnDelay and
            // AllOnInstant; zero or a negative number sets no flag.
            if (levelNumber > 0) authLevel.AddUser = true;
            if (levelNumber > 1) authLevel.AllOnDelay = true;
            if (levelNumber > 2) authLevel.AllOnInstant = true;
            if (levelNumber > 3) authLevel.AwayArm = true;
            if (levelNumber > 4) authLevel.BellTest = true;
            if (levelNumber > 5) authLevel.AllOnDelay = true;
            if (levelNumber > 6) authLevel.BypassAPoint = true;
            if (levelNumber > 7) authLevel.ChangeDateandTime = true;
            if (levelNumber > 8) authLevel.ChangeOutputs = true;
            if (levelNumber > 9) authLevel.CustomFunction10 = true;
            if (levelNumber > 10) authLevel.ChangeSkeds = true;
            if (levelNumber > 11) authLevel.ChangePasscodes = true;
            if (levelNumber > 12) authLevel.DisarmArea = true;
            if (levelNumber > 13) authLevel.IntrusionWalkTest = true;
            if (levelNumber > 14) authLevel.DisarmOnlyTheinterior = rnd.Next(1) == 1;
            
            // Flags not reached by the thresholds keep whatever value the AuthorityLevel type
            // gives them by default.
            return authLevel;
        }
        
        #endregion
    }
}
