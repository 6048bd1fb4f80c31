/*
 * Defines query-style handlers, where each function type is paired with a result type. The
 * constraint on IFunctionHandler requires the query to implement IFunction of that same result, so
 * HandleAsync returns a Task of the matching result. The factory creates a new handler for each
 * kind of read: panel identity and characteristics, the connect sequence, configured entities and
 * their text, states of areas, doors, outputs, points and cameras, users and names, alarm memory
 * detail, panel time and authority level maps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Core.Enumerations;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Functions;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IFunctionHandlerFactory {
        IFunctionHandler<PanelIdentityFunction, PanelIdentityByteReply> CreateNewPanelIdentityFunctionHandler();
        /// <summary>
        /// This and the next creator return the same handler type, so callers cannot tell them
        /// apart by type.
        /// </summary>
        IFunctionHandler<PanelCharacteristicsBytesFunction, PanelCharacteristicsBytesReply> CreateNewPanelIdentityWithFeatureBitsFunctionHandler();
        IFunctionHandler<PanelCharacteristicsBytesFunction, PanelCharacteristicsBytesReply> CreateNewPanelCharacteristicsBytesFunctionsHandler();

        /// <summary>
        /// Unlike every other creator here, this one takes features and a Mode2ConnectionUsers
        /// value when it is created.
        /// </summary>
        IFunctionHandler<Functions.ConnectSequenceFunctions.ConnectSequenceFunction, ConnectedInfo> CreateNewConnectSequenceFunctionHandler(
            Features features, Mode2ConnectionUsers mode2ConnectionUsers);

        IFunctionHandler<RetrieveConfiguredEntitiesFunction, ConfiguredItemsReply> CreateNewRetrieveConfiguredEntityFunctionHandler();
        IFunctionHandler<EntityTextFunction, EntityTextReply> CreateNewEntityTextFunctionHandler();
        /// <summary>
        /// Its result is a plain list of entity numbers rather than a reply type.
        /// </summary>
        IFunctionHandler<EntitiesNeedingTextUpdateFunction, List<int>> CreateNewEntitiesNeedingTextUpdateFunctionHandler();
        IFunctionHandler<PointsInAreaFunction, PointsInAreasReply> CreateNewPointsInAreaFunctionHandler();
        IFunctionHandler<CameraAddressFunction, CameraAddressReply> CreateNewCameraAddressFunctionHandler();
        IFunctionHandler<RetrieveAlarmMemoryDetailFunction, AlarmMemoryDetailReply> CreateNewRetrieveAlarmMemoryDetailFunctionHandler();
        IFunctionHandler<RetrieveAreaStatesFunction, AreaStatesReply> CreateNewRetrieveAreaStatesFunctionHandler();
        IFunctionHandler<RetrieveDoorStatesFunction, DoorStatesReply> CreateNewRetrieveDoorStatesFunctionHandler();
        IFunctionHandler<RetrieveOutputStatesFunction, OutputStateReply> CreateNewRetrieveOutputStatesFunctionHandler();
        IFunctionHandler<RetrievePointStatesFunction, PointStatesReply> CreateNewRetrievePointStatesFunctionHandler();
        IFunctionHandler<GetPanelUserFunction, RequestUserReply> CreateNewGetPanelUserFunctionHandler();
        IFunctionHandler<RetrieveConfiguredUsersFunction, ConfiguredUsersReply> CreateNewRetrieveConfiguredUsersFunctionHandler();
        IFunctionHandler<RetrieveUserNamesFunction, UserNamesReply> CreateNewRetrieveUserNamesFunctionHandler();
        IFunctionHandler<ChangedPanelStateFunction, PanelStateChangeReply> CreateNewChangedPanelStateFunctionHandler();
        /// <summary>
        /// Its result is a plain DateTime rather than a reply type.
        /// </summary>
        IFunctionHandler<GetTimeFunction, DateTime> CreateNewGetTimeFunctionHandler();
        IFunctionHandler<RetrieveAuthorityLevelMapFunction, AuthorityLevelReply> CreateNewRetrieveAuthorityLevelMapFunctionHandler();
        IFunctionHandler<RetrieveCameraStatesFunction, CameraStatesReply> CreateNewRetrieveCameraStatesFunctionHandler();
    }

    /// <summary>
    /// The in modifier makes the handler contravariant in the query, so a handler for a base query
    /// type can stand in for one that expects a derived query.
    /// </summary>
    public interface IFunctionHandler<in TQuery, TResult> where TQuery : IFunction<TResult> {
        Task<TResult> HandleAsync(TQuery function);
    }
}
