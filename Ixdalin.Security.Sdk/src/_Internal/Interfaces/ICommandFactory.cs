/*
 * Builds every command the SDK sends to a panel: session setup and time, identity and
 * characteristics, subscriptions, alarm detail, and the configured items, text, CRCs and states of
 * areas, cameras, doors, outputs, points and users. Each Make method takes plain numbers, enums,
 * lists or DTOs and returns a command ready to queue, and MakeBatchCommand can wrap several built
 * commands into one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixdalin.Core.Enumerations;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Operations;
using User = Ixdalin.Security.Sdk._Internal.Dtos.User;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface ICommandFactory {
        /// <summary>
        /// Settable, so the panel's feature set can be assigned to the factory after it is
        /// constructed.
        /// </summary>
        Features Features { get; set; }
        ICommand MakeMode2ConnectionCommand(Mode2ConnectionUsers userType, string password);
        ICommand MakeTerminateSessionCommand();
        ICommand MakeGetPanelTimeCommand();
        ICommand MakeSetPanelTimeCommand(DateTime dateTime);
        ICommand MakeWhatAreYouCommand();
        ICommand MakePanelIdentityWithFeatureBitCommand();
        ICommand MakePanelCharacteristicsCommand();
        ICommand MakePanelStatusCommand();
        /// <summary>
        /// The plural form takes requested events while the singular form takes raw configuration
        /// bytes; the command format is an int in one and a byte in the other.
        /// </summary>
        ICommand MakeSetSubscriptionsCommand(List<RequestedEvent> requestedEvents, int commandFormat);
        ICommand MakeSetSubscriptionCommand(byte[] configurationBytes, byte commandFormat);
        ICommand MakeRequestSubscriptionsCommand(int commandFormat);
        ICommand MakeAlarmEventDetailCommand(AlarmTypes alarmType);
        /// <summary>
        /// Overload that adds a last area number and a last item number to the request for the same
        /// alarm type.
        /// </summary>
        ICommand MakeAlarmEventDetailCommand(AlarmTypes alarmType, int lastAreaNumber, int lastItemNumber);
        ICommand MakeConfiguredAreasCommand();
        /// <summary>
        /// CRC and text requests take a Languages value, so text is requested per language.
        /// </summary>
        ICommand MakeAreaCrcsCommand(Languages language);
        ICommand MakeAreaTextCommand(int areaNumber, Languages language);
        ICommand MakeAreaStatesCommand(List<int> areaNumbers);
        /// <summary>
        /// Takes configured areas as a BitArray, while the other area commands take lists of area
        /// numbers.
        /// </summary>
        ICommand MakeNotReadyToArmListCommand(BitArray configuredAreas);
        /// <summary>
        /// The only member returning ITrackableCommand, so area arm commands can carry a tracking
        /// id and send and reply times.
        /// </summary>
        ITrackableCommand MakeAreaArmCommand(AreaCommands areaCommand, List<int> areaNumbers);
        ICommand MakeSetWatchModeStateCommand(WatchModeStates watchModeState, List<int> areaNumbers);
        ICommand MakeSilenceBellsCommand(List<int> areaNumberList);
        ICommand MakeSendReportCommand(DiagnosticReports diagnosticReport);
        ICommand MakeResetSensorsCommand(List<int> areaNumberList);
        ICommand MakeActivateBellsCommand(List<int> areaNumberList);
        ICommand MakeCameraCrcsCommand(Languages language);
        ICommand MakeConfiguredCamerasCommand();
        ICommand MakeCameraTextCommand(int cameraNumber, Languages language);
        ICommand MakeCameraLiveDataCommand(int cameraNumber);
        ICommand MakeDoorCrcsCommand(Languages language);
        ICommand MakeConfiguredDoorsCommand();
        ICommand MakeDoorTextCommand(int doorNumber, Languages language);
        ICommand MakeDoorStatesCommand(List<int> doorNumbers);
        /// <summary>
        /// Door and output state commands each act on one entity number with a command enum value.
        /// </summary>
        ICommand MakeDoorSendStateCommand(DoorCommands doorCommand, int doorNumber);
        ICommand MakeConfiguredOutputsCommand();
        ICommand MakeOutputCrcsCommand(Languages language);
        ICommand MakeOutputTextCommand(int outputNumber, Languages language);
        ICommand MakeSetOutputStateCommand(OutputCommands outputCommand, int outputNumber);
        /// <summary>
        /// The BitArray holds one bit for each configured output.
        /// </summary>
        ICommand MakeOutputStatesCommand(BitArray configuredOutputs);
        ICommand MakeConfiguredPanelUsersCommand();
        /// <summary>
        /// Takes a starting user number rather than a list of users.
        /// </summary>
        ICommand MakeUserNamesCommand(int startingNumber);
        /// <summary>
        /// User here is the internal Dtos.User type chosen by the using alias.
        /// </summary>
        ICommand MakeAddPanelUserCommand(User user);
        ICommand MakeSetUserInfoCommand(UserInfo user);
        ICommand MakeUpdatePanelUserCommand(User user);
        /// <summary>
        /// Takes the whole DeletePanelUserOperation rather than a user number or user DTO.
        /// </summary>
        ICommand MakeDeletePanelUserCommand(DeletePanelUserOperation deletePanelUserOperation);
        ICommand MakeRequestUserCommand(int userNumber);
        ICommand MakeRequestUserInfoCommand(int userNumber);
        ICommand MakeRequestAuthorityLevelMapCommand(int levelNumber);
        /// <summary>
        /// The only method that returns a string rather than a command: it turns PIN bytes into
        /// text.
        /// </summary>
        string DecodePin(IEnumerable<byte> pinBytes);
        ICommand MakeConfiguredPointsCommand();
        ICommand MakePointCrcsCommand(Languages language);
        ICommand MakePointTextCommand(int pointNumber, Languages language);
        /// <summary>
        /// Needs both the area number and the list of configured point numbers.
        /// </summary>
        ICommand MakePointsInAreaCommand(int areaNumber, List<int> configuredPointNumbers);
        ICommand MakeListBypassedPointsCommand();
        ICommand MakeListFaultedPointsCommand();
        ICommand MakeBypassPointsCommand(List<int> pointNumbers);
        ICommand MakeUnbypassPointsCommand(List<int> pointNumbers);
        /// <summary>
        /// startAt defaults to 0 when left out.
        /// </summary>
        ICommand MakeBatchConfiguredItemCommand(int startAt = 0);
        ICommand MakeAreasWithAlarmMemory(AlarmTypes alarmType);
        /// <summary>
        /// Wraps a list of already built commands into one command with the given description.
        /// </summary>
        ICommand MakeBatchCommand(List<ICommand> batchCommandList, string description);
    }
}
