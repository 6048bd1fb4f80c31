/*
 * Keeps the SDK's record of configured entities and their known states, and reports differences as
 * changeset objects. Determine methods take fresh panel data as lists and return what changed;
 * SetSingle methods take one entity number and a new value and return a changeset; Get methods
 * return lists of tracked configured numbers.
 */
using System.Collections.Generic;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk._Internal.Dtos;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface ITracker {
        AreaStatesChangeset RemoveMissingConfiguredAreas(List<int> configuredAreaNumbers);
        PointStatesChangeset RemoveMissingConfiguredPoints(List<int> configuredPointNumbers);
        List<int> GetConfiguredAuthorityLevelNumbers();
        List<int> GetConfiguredAreaNumbers();
        List<int> GetConfiguredCameraNumbers();
        List<int> GetConfiguredDoorNumbers();
        List<int> GetConfiguredOutputNumbers();
        List<int> GetConfiguredPanelUserNumbers();
        PanelUserChangeset DetermineChangedUserNames(List<UserSummary> userSummaries);
        List<int> GetConfiguredPointNumbers();
        PointStatuses GetPointStatus(int pointNumber);
        AreaStatesChangeset DetermineChangedAreaStates(List<AreaState> newStates);
        AreaStatesChangeset DetermineChangedConfiguredAreas(IList<int> newConfiguredAreas);
        /// <summary>
        /// Camera changes come back as CameraStatesChanges built from a list of camera numbers, not
        /// as a Changeset type.
        /// </summary>
        CameraStatesChanges DetermineChangedCameraStates(List<int> cameras);
        DoorStatesChangeset DetermineChangedDoorStates(List<DoorState> newStates);
        /// <summary>
        /// Output changes need both the new configured output list and the new output states.
        /// </summary>
        OutputStatesChangeset DetermineChangedOutputStates(List<int> newConfiguredOutputs, List<OutputState> newStates);
        PanelUserChangeset DetermineChangedPanelUsers(List<int> newConfiguredPanelUsers);
        AuthorityLevelChangeset DetermineChangedAuthorityLevels(List<AuthorityLevel> newAuthorityLevels);
        PointStatesChangeset DetermineChangedPointStates(List<PointState> newStates);
        AreaStatesChangeset SetSingleAreaReadyStateChange(int areaNumber, bool isReady);
        AreaStatesChangeset SetSingleAreaArmStateChange(int areaNumber, AreaArmingStates areaArmingState);
        DoorStatesChangeset SetSingleDoorStateChange(int doorNumber, DoorModes doorMode);
        OutputStatesChangeset SetSingleOutputStateChange(int outputNumber, bool isOn);
        PointStatesChangeset SetSinglePointStatus(int pointNumber, PointStatuses pointStatus);
        /// <summary>
        /// Takes both the physical point status and the fault state, and returns its own extended
        /// changeset type.
        /// </summary>
        PointExtendedStatesChangeset SetSinglePointExtendedStatus(int pointNumber, PointStatuses pointStatus, PointFaultStates pointFaultState);
        /// <summary>
        /// Takes the changed area alarms together with the alarm types that were removed.
        /// </summary>
        AreaStatesChangeset DetermineAreaAlarmChanges(List<AreaAlarm> areaAlarmChanges, List<AlarmTypes> alarmTypesRemoved);
    }
}
