using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Core;
using Ixdalin.Core;
using Ixdalin.Security.Sdk._Internal;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Operations;
using Ixdalin.Security.Sdk._Internal.Validations;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.EventArgs;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.Sdk.Utility.Extensions;
using Enumerations;

namespace Ixdalin.Security.Sdk
{
    using FeatureBits;
    using Ixdalin.Security.Sdk.Subscriptions;
    using ServiceStack.Logging;
    using Ixdalin.Core.Enumerations;
    using Ixdalin.Security.Sdk._Internal.Enumerations;

    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        /// Startup runs strictly in sequence, with each step awaited before the next begins. First
        /// each requested event is handed to CalculateMetadataRetrievalFactor, then point counts
        /// per area are fetched, then camera addresses, and only then are subscriptions created. An
        /// exception in any earlier step leaves every subscription unset.
        /// </summary>
        public async Task StartEventsAsync(List<RequestedEvent> registerEvents)
        {
            // registerEvents is dereferenced here before anything else, so a null list throws at
            // once and nothing is fetched.
            Log.Info($"<{_sessionId}> - Starting events for {registerEvents.Count} request");
            foreach (RequestedEvent requestedEvent in registerEvents)
            {
                // Each request is processed one at a time. The interval logged afterwards is read
                // from _features only after every request has gone through this call.
                CalculateMetadataRetrievalFactor(requestedEvent);
            }
            Log.Info($"<{_sessionId}> - {registerEvents.Count} request processed. SDK will fetch text at {_features.MetadataRetrievalSeconds} seconds interval");
            // Points and camera addresses are refreshed before observers exist, so the first
            // notifications are built on top of an already filled cache.
            await FetchChangedPointsInAreaAsync();
            await FetchChangedCameraAddressesAsync();
            await SetSubscriptionsAsync(registerEvents);
        }

        /// <summary>
        /// The feature-bits map is fetched from the panel on every call and wrapped in a new
        /// service, so each caller gets a separate snapshot. The logged count is the number of
        /// feature names in that map.
        /// </summary>
        public async Task<IPanelCharacteristicsService> GetPanelCharacteristicsServiceAsync()
        {
            var function = new GetFeatureBitsMapFunction(_operationHandlerFactory);
            var featureBitsMap = await function.ExecuteAsync();
            IPanelCharacteristicsService panelCharacteristicsService = new PanelCharacteristicsService(featureBitsMap);
            Log.Info($"<{_sessionId}> - Feature bits map has {panelCharacteristicsService.GetFeatureBits().Count} feature names.");
            return panelCharacteristicsService;            
        }

        internal async Task FetchChangedPointsInAreaAsync()
        {
            // One call returns the point counts for all areas. Each area's entry is then handed to
            // its own ContentPointsInArea.
            var function = new GetPointCountsPerAreaFunction(_operationHandlerFactory);
            var pointsCountList = await function.ExecuteAsync();
            // Areas are numbered from 1 through _features.NumberOfAreas inclusive. For example, 4
            // areas read entries 1, 2, 3 and 4 of pointsCountList, so the result needs an entry
            // for each of those numbers, and entry 0 is never read here. Areas are fetched one
            // after another, not in parallel.
            for (var areaNumber = 1; areaNumber <= _features.NumberOfAreas; areaNumber++ )
            {
                ContentPointsInArea contentPointsInArea = new ContentPointsInArea(_operationHandlerFactory, areaNumber, pointsCountList[areaNumber]);
                await contentPointsInArea.FetchChangedPointsAsync();
            }
            return;
        }

        internal async Task FetchChangedCameraAddressesAsync()
        {
            var function = new CameraCountFunction(_operationHandlerFactory);
            // The total camera count from the panel sets how many cameras CameraAddresses works
            // over, independent of _features.NumberOfCameras.
            var totalCameras = await function.ExecuteAsync();

            var cameraAddress = new CameraAddresses(_operationHandlerFactory, totalCameras);
            await cameraAddress.FetchChangedCameraAddresses();

            return;
        }

        /// <summary>
        /// The panel reports which entities need their text refreshed, as a map from entity type
        /// number to a list of ids. The Dictionary indexer throws KeyNotFoundException unless the
        /// result holds a key for each of camera, area, door, output and point, even when a list is
        /// empty. Ids are refreshed one at a time, in the order cameras, areas, doors, outputs,
        /// points.
        /// </summary>
        internal async Task UpdateEntityTextAsync(EntitiesNeedingTextUpdateFunction function)
        {
            Dictionary<int, List<int>> entitiesNeedingUpdate = await function.ExecuteAsync();
            var cameras = entitiesNeedingUpdate[(int)EntityTypes.Camera];
            if (cameras.Count > 0)
            {
                foreach (int cameraId in cameras)
                {
                    // Each camera's cached state is looked up in the singleton and refreshes its
                    // own text from the panel. The cache is therefore updated in place rather than
                    // replaced.
                    CameraAddressState cameraAddressState = SdkStates.getInstance().getCameraAddressState(cameraId);
                    await cameraAddressState.UpdateTextFromPanelAsync();
                }
            }
            var areas = entitiesNeedingUpdate[(int)EntityTypes.Area];
            if (areas.Count > 0)
            {
                foreach (int areaId in areas)
                {
                    // Areas use UpdateAreaTextAsync on the cached AreaState. Cameras and points
                    // instead use UpdateTextFromPanelAsync.
                    AreaState state = SdkStates.getInstance().getAreaState(areaId);
                    await state.UpdateAreaTextAsync();
                }
            }
            var doors = entitiesNeedingUpdate[(int)EntityTypes.Door];
            if (doors.Count > 0)
            {
                Log.Error($"<{_sessionId}> - DoorState.UpdateDoorTextAsync not implemented");
            }
            var outputs = entitiesNeedingUpdate[(int)EntityTypes.Output];
            if (outputs.Count > 0)
            {
                Log.Error($"<{_sessionId}> - OutputState.UpdateOutputTextAsync not implemented");
            }
            var points = entitiesNeedingUpdate[(int)EntityTypes.Point];
            if (points.Count > 0)
            {
                foreach (int pointId in points)
                {
                    // Point text is refreshed on the cached PointState. This is the same object
                    // that the point monitor later publishes through.
                    PointState pointState = SdkStates.getInstance().getPointState(pointId);
                    await pointState.UpdateTextFromPanelAsync();
                }
            }
            return;
        }

        /// <summary>
        /// Each request is matched on its Id against the Subscription values. An Id with no
        /// matching case is skipped without a log or error beyond the line above. Every matched
        /// request gets its own observer, subscribed to the output returned by
        /// _transport.GetOutput() at that moment. The returned subscription is kept in
        /// _subscriptions.
        /// </summary>
        public async Task SetSubscriptionsAsync(List<RequestedEvent> requestedEvents)
        {
            foreach (RequestedEvent request in requestedEvents)
            {
                Log.Info($"<{_sessionId}> Setting subscription: {request}");

                switch (request.Id)
                {
                    case (int)Subscription.Area:
                        // Area subscriptions take their starting change number from the ALARM
                        // entity type. MonitorAreaStatesAsync later reads AreaChangeNumber as its
                        // transaction id, so storing it first keeps polling from starting at an
                        // older number.
                        var function = new GetHighestChangeNumberFunction(_operationHandlerFactory, SubscriptionEntityType.ALARM);
                        var highestChangeNumber = await function.ExecuteAsync();
                        SdkStates.getInstance().AreaChangeNumber = highestChangeNumber;

                        // Area, camera contact and camera metadata observers receive the operation
                        // handler and cancellation factories. Date/time, door, output, panel and
                        // point observers are built from the request alone.
                        AreaObserver areaObserver = new AreaObserver(request, _operationHandlerFactory, _cancellationTokenFactory);
                        _subscriptions.Add(areaObserver.Subscription(await _transport.GetOutput()));
                        break;
                    case (int)Subscription.CameraContact:
                        CameraObserver co = new CameraObserver(request, _operationHandlerFactory, _cancellationTokenFactory);
                        _subscriptions.Add(co.Subscription(await _transport.GetOutput()));
                        break;
                    case (int)Subscription.CameraMetadata:
                        CameraMetadataObserver cmo = new CameraMetadataObserver(request, _operationHandlerFactory, _cancellationTokenFactory);
                        _subscriptions.Add(cmo.Subscription(await _transport.GetOutput()));
                        break;
                    case (int)Subscription.DateTime:
                        DateTimeObserver dto = new DateTimeObserver(request);
                        _subscriptions.Add(dto.Subscription(await _transport.GetOutput()));
                        break;
                    // All fourteen door event ids fall through to one branch. Each matching
                    // request still creates its own DoorObserver, so a list holding three door
                    // event ids yields three door subscriptions.
                    case (int)Subscription.DoorAccessGranted:
                    case (int)Subscription.DoorClosedUndetected:
                    case (int)Subscription.DoorEgressActivated:
                    case (int)Subscription.DoorHeldOpen:
                    case (int)Subscription.DoorInvalidAccessAttempt:
                    case (int)Subscription.DoorInvalidAccessUnlockScheduleAndUserCodeNeeded:
                    case (int)Subscription.DoorInvalidAreaOrAccessLevel:
                    case (int)Subscription.DoorInvalidScheduleOrPin:
                    case (int)Subscription.DoorInvalidUserCodeOrFacilityCode:
                    case (int)Subscription.DoorLockoutUserCode:
                    case (int)Subscription.DoorOpenedForced:
                    case (int)Subscription.DoorOpenedUndetected:
                    case (int)Subscription.DoorRexActivated:
                    case (int)Subscription.DoorRexShortCircuit:
                        DoorObserver doorAccessGranted = new DoorObserver(request);
                        _subscriptions.Add(doorAccessGranted.Subscription(await _transport.GetOutput()));
                        break;
                    case (int)Subscription.OutputStates:
                        OutputObserver oo = new OutputObserver(request);
                        _subscriptions.Add(oo.Subscription(await _transport.GetOutput()));
                        break;
                    case (int)Subscription.Panel:
                        ControlPanelObserver cpo = new ControlPanelObserver(request);
                        _subscriptions.Add(cpo.Subscription(await _transport.GetOutput()));
                        break;
                    case (int)Subscription.Point:
                        // As with areas, the panel's highest point change number is stored in the
                        // singleton before the observer is created. UpdatePointStatesAsync
                        // refreshes the same value on every poll.
                        var pointStatefunction = new GetHighestChangeNumberFunction(_operationHandlerFactory, SubscriptionEntityType.POINT);
                        var pointHighestChangeNumber = await pointStatefunction.ExecuteAsync();
                        SdkStates.getInstance().PointChangeNumber = pointHighestChangeNumber;

                        PointObserver po = new PointObserver(request);
                        _subscriptions.Add(po.Subscription(await _transport.GetOutput()));
                        break;
                }
            }
        }

        #region users

        /// <summary>
        ///     Async version of get user.  This will call the panel each time a user is requested
        /// </summary>
        private async Task GetPanelUserAsync(GetPanelUserCommand getPanelUserCommand)
        {
            // Every user type other than Temporary takes the default branch; the position of
            // default in the switch does not affect matching. Temporary users also pass their
            // authority type. Both branches pass false as HandleAsync's second argument, and
            // nothing is returned to the caller.
            switch (getPanelUserCommand.enumUserType)
            {
                default:
                    await OperationFactory.CreateNewControlPanelOperationHandler().HandleAsync(
                        new GetPanelUser(getPanelUserCommand.userID, getPanelUserCommand.getUserCommand), false);
                    break;
                case eSdkUserType.Temporary:
                    await OperationFactory.CreateNewControlPanelOperationHandler().HandleAsync(
                        new GetTemporaryPanelUser(getPanelUserCommand.userID, getPanelUserCommand.enumAuthorityType,
                            getPanelUserCommand.getUserCommand), false);
                    break;
            }
        }

        private async Task AddPanelUserAsync(AddPanelUserCommand addPanelUserCommand)
        {
            // Both branches send an AddPanelUser built from the whole command. The only difference
            // is that temporary users pass false as HandleAsync's second argument, while other
            // types use the handler's default.
            switch (addPanelUserCommand.enumUserType)
            {
                default:
                    await OperationFactory.CreateNewControlPanelOperationHandler()
                        .HandleAsync(new AddPanelUser(addPanelUserCommand));
                    break;
                case eSdkUserType.Temporary:
                    await OperationFactory.CreateNewControlPanelOperationHandler()
                        .HandleAsync(new AddPanelUser(addPanelUserCommand), false);
                    break;
            }
        }

        public async Task UpdatePanelUserAsync(UpdatePanelUserCommand updatePanelUserCommand)
        {
            // For temporary users nothing is sent to the panel. The method only logs at Info level
            // and completes normally, so the caller receives no exception or failure result.
            switch (updatePanelUserCommand.enumUserType)
            {
                default:
                    await OperationFactory.CreateNewControlPanelOperationHandler()
                        .HandleAsync(new UpdatePanelUser(updatePanelUserCommand));
                    break;
                case eSdkUserType.Temporary:
                    Log.Info(nameof(UpdatePanelUserAsync) + " not supported for temporary users.");
                    break;
            }
        }

        public async Task DeletePanelUserAsync(DeletePanelUserCommand deletePanelUserCommand)
        {
            // Deletion sends only the user id. Temporary users are routed to
            // DeleteTemporaryPanelUser instead of DeletePanelUser.
            switch (deletePanelUserCommand.enumUserType)
            {
                default:
                    await OperationFactory.CreateNewControlPanelOperationHandler().HandleAsync(
                        new DeletePanelUser(deletePanelUserCommand.userId));
                    break;
                case eSdkUserType.Temporary:
                    await OperationFactory.CreateNewControlPanelOperationHandler()
                        .HandleAsync(new DeleteTemporaryPanelUser(deletePanelUserCommand.userId));
                    break;
            }
        }

        #endregion users

        #region areas

        #endregion areas
        #region panels

        public async Task SetPanelTimeAsync()
        {
            // No time value is passed from here. What time the panel is set to is decided by the
            // SetPanelTime operation.
            await OperationFactory.CreateNewControlPanelOperationHandler().HandleAsync(new SetPanelTime());
        }

        public async Task<DateTime> GetPanelTimeAsync()
        {
            // A new handler is created for every request.
            IControlPanelOperationHandler handler = OperationFactory.CreateNewControlPanelOperationHandler();
            GetPanelTimeOperation getPanelTimeOperation = new GetPanelTimeOperation();
            await handler.HandleAsync(getPanelTimeOperation);
            // The panel's time arrives as text in SuccessData and is parsed with DateTime.Parse
            // under the current culture. Text that cannot be parsed throws FormatException, and a
            // null SuccessData throws ArgumentNullException.
            DateTime time = DateTime.Parse(getPanelTimeOperation.SuccessData);

            return time;
        }

        private async Task ResetSensorsAsync(List<int> areaNumberList)
        {
            // Reset, silence and activate each pass the caller's area list unchanged to a fresh
            // control panel handler and return nothing.
            await OperationFactory.CreateNewControlPanelOperationHandler().HandleAsync(new ResetSensors(areaNumberList));
        }

        private async Task SilenceBellsAsync(List<int> areaNumberList)
        {
            await OperationFactory.CreateNewControlPanelOperationHandler().HandleAsync(new SilenceBells(areaNumberList));
        }

        private async Task ActivateBellsAsync(List<int> areaNumberList)
        {
            await OperationFactory.CreateNewControlPanelOperationHandler()
                .HandleAsync(new ActivateBells(areaNumberList));
        }

        /// <summary>
        ///     Arm, stay arm or disarm a list of areas
        /// </summary>
        internal async Task ProcessArmOperationAsync(AreaOperation operation, [CallerMemberName]string sender = "Unspecified")
        {
            // The builder exists only for the log line. Each area number is written with a leading
            // space, so [1, 3] is logged as "[ 1 3]". A null or empty list is logged as "[]". The
            // operation itself is still sent even then.
            StringBuilder areastring = new StringBuilder();
            if (operation.AreaNumberList != null && operation.AreaNumberList.Count > 0)
            {
                foreach (var areanum in operation.AreaNumberList)
                {
                    areastring.Append($" {areanum}");
                }
            }

            // Arm operations go through _operationHandlerFactory, while the user and panel
            // commands above go through OperationFactory.
            IAreaOperationHandler operationHandler = _operationHandlerFactory.CreateNewAreaOperationHandler();
            var armAreasResult = await operationHandler.HandleAsync(operation);
            // The handler's returned result is only logged. Nothing is published to subscribers
            // from this method. sender is filled by the compiler with the calling member's name
            // unless the caller passes one.
            Log.InfoFormat($"<{_sessionId}> - process arm operation - entity: {operation.EntityType}, areaNumberList: [{areastring}], operation: {operation.ArmOperation}, result: [{armAreasResult}], caller: [{sender}]");
        }

        #endregion

        #region reports

        private async Task SendReportAsync(DiagnosticReports diagnosticReport)
        {
            // The chosen report is sent through a fresh control panel handler, and no result is
            // returned.
            await OperationFactory.CreateNewControlPanelOperationHandler().HandleAsync(new SendReport(diagnosticReport));
        }

        #endregion

        #region doors

        internal async Task ProcessDoorOperationAsync(DoorOperation operation, [CallerMemberName] string sender = "Unspecified")
        {
            // As with areas, the door numbers are joined with leading spaces only for the log. A
            // null or empty list still reaches the handler.
            var doorIDString = new StringBuilder();
            if (operation.DoorNumberList != null && operation.DoorNumberList.Count > 0)
            {
                foreach (var doornum in operation.DoorNumberList)
                {
                    doorIDString.Append($" {doornum}");
                }
            }

            IDoorOperationHandler operationHandler = _operationHandlerFactory.CreateNewDoorOperationHandler();
            // The handler writes its outcome into operation.ActionResult. The log and the
            // notification choice below both read it afterwards.
            await operationHandler.HandleAsync(operation);
            Log.InfoFormat(
                $"<{_sessionId}> - ProcessDoorOperationAsync returned {Enum.GetName(typeof(ActionResults), operation.ActionResult)} doorNumbers:[{doorIDString}] function:{Enum.GetName(typeof(DoorCommand), operation.CommandCode)}");

            // Two notification schemes depend on _features.AutomationProtocolVersion. Below 4.0.0,
            // a batch result is published for every call, success or not. From 4.0.0 on, a
            // notification is published only when the command did not succeed.
            if (_features.AutomationProtocolVersion < new IxdalinVersion(4, 0, 0))
            {
                // One BatchInformation is built per door, all carrying the same ActionResult cast
                // to eBatchOperationResult. For example, doors [2, 5] with result r give entries
                // (r, 2) and (r, 5). This loop enumerates DoorNumberList, so on these protocol
                // versions the list must not be null.
                var batchinfo = new List<BatchInformation>();
                foreach (int doornum in operation.DoorNumberList)
                {
                    batchinfo.Add(new BatchInformation((eBatchOperationResult) operation.ActionResult, doornum));
                }
                _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                {
                    SubscriptionList =
                        new SubscriptionListData
                        {
                            SubscriptionList = new List<SubscriptionData>
                            {
                                new BatchInformationData
                                {
                                    // The envelope's ErrorCode is Success whatever the door result
                                    // was. The real outcome travels only inside each
                                    // BatchInformation. transactionNumber is fixed at -1.
                                    Id = (int)Subscription.BatchCommandReceived,
                                    transactionNumber = -1,
                                    BatchInformation = batchinfo
                                }
                            }
                        },
                    Context = sender,
                    ErrorCode = (int) ActionResults.Success
                });
            }            
            else if (operation.ActionResult != (int) ActionResults.Success)
            {
                // On 4.0.0 and later, a failed LOCK, PERMANENTLY_UNLOCK or TEMPORARILY_UNLOCK
                // publishes a matching cancellation id, with the failure code as ErrorCode. Any
                // other command code publishes nothing on failure.
                switch (operation.CommandCode)
                {
                    case (int) DoorCommand.LOCK:
                    {
                        _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                        {
                            SubscriptionList =
                                new SubscriptionListData
                                {
                                    SubscriptionList = new List<SubscriptionData>
                                    {
                                        new DoorAccessGrantedData
                                        {
                                            // The payload carries only the cancellation Id. The
                                            // door numbers are not included in it.
                                            Id = (int) Subscription.CancelledLockDoor
                                        }
                                    }
                                },
                            Context = sender,
                            ErrorCode = operation.ActionResult
                        });
                    }
                        break;
                    case (int) DoorCommand.PERMANENTLY_UNLOCK:
                    {
                        _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                        {
                            SubscriptionList =
                                new SubscriptionListData
                                {
                                    SubscriptionList = new List<SubscriptionData>
                                    {
                                        new DoorAccessGrantedData
                                        {
                                            Id = (int) Subscription.CancelledUnlockDoor
                                        }
                                    }
                                },
                            Context = sender,
                            ErrorCode = operation.ActionResult
                        });
                    }
                        break;
                    case (int) DoorCommand.TEMPORARILY_UNLOCK:
                    {
                        _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                        {
                            SubscriptionList =
                                new SubscriptionListData
                                {
                                    SubscriptionList = new List<SubscriptionData>
                                    {
                                        new DoorAccessGrantedData
                                        {
                                            Id = (int) Subscription.CancelledGrantAccessCommand
                                        }
                                    }
                                },
                            Context = sender,
                            ErrorCode = operation.ActionResult
                        });
                    }
                        break;
                }
            }
        }

        #endregion

        #region bypass/unbypass

        public async Task BypassPointsAsync(List<int> pointNumbers)
        {
            // Bypass and unbypass follow the same pattern: a fresh point handler, and an operation
            // whose list is a new copy of the caller's numbers. Later changes to the caller's list
            // therefore do not affect the request. List.AddRange throws ArgumentNullException if
            // pointNumbers is null.
            IPointOperationHandler operationHandler = _operationHandlerFactory.CreateNewPointOperationHandler();

            IPointOperation operation = new BypassPointsOperation
            {
                PointNumberList = new List<int>()
            };
            operation.PointNumberList.AddRange(pointNumbers);

            // The handler's result is only logged. No notification is published from here.
            var bypassResult = await operationHandler.HandleAsync(operation);
            Log.Info($"<{_sessionId}> - BypassPointsAsync returned {bypassResult}");
        }

        public async Task UnbypassPointsAsync(List<int> pointNumbers)
        {
            IPointOperationHandler operationHandler = _operationHandlerFactory.CreateNewPointOperationHandler();

            IPointOperation operation = new UnbypassPointsOperation
            {
                PointNumberList = new List<int>()
            };
            operation.PointNumberList.AddRange(pointNumbers);

            var unbypassResult = await operationHandler.HandleAsync(operation);
            Log.Info($"<{_sessionId}> - UnbypassPointsAsync returned {unbypassResult}");
        }
        #endregion

        #region outputs

        internal async Task ProcessOutputOperationAsync(OutputOperation operation, [CallerMemberName] string sender = "Unspecified")
        {
            // Output operations follow the door pattern. The handler sets ActionResult, and that
            // value then decides which notification, if any, is published.
            IOutputOperationHandler operationHandler = _operationHandlerFactory.CreateNewOutputOperationHandler();
            await operationHandler.HandleAsync(operation);
            Log.Info($"<{_sessionId}> - ProcessOutputOperationAsync returned ActionResult {operation.ActionResult}");

            // Below protocol version 4.0.0, every call publishes a BatchCommandReceived with one
            // entry per output number, each carrying ActionResult, while the envelope's ErrorCode
            // is Success. OutputNumberList must not be null on this path, because it is
            // enumerated.
            if (_features.AutomationProtocolVersion < new IxdalinVersion(4, 0, 0))
            {
                var batchinfo = new List<BatchInformation>();
                foreach (int outputnum in operation.OutputNumberList)
                {
                    batchinfo.Add(new BatchInformation((eBatchOperationResult)operation.ActionResult,outputnum));
                }
                _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                {
                    SubscriptionList =
                        new SubscriptionListData
                        {
                            SubscriptionList = new List<SubscriptionData>
                            {
                                new BatchInformationData
                                {
                                    Id = (int)Subscription.BatchCommandReceived,
                                    transactionNumber = -1,
                                    BatchInformation = batchinfo
                                }
                            }
                        },
                    Context = sender,
                    ErrorCode = (int)ActionResults.Success
                }); 
            }
            else if (operation.ActionResult != (int)ActionResults.Success)
            {
                // From 4.0.0 on, each of the four output commands maps to its own cancellation id
                // when it fails. Any other command code publishes nothing.
                switch (operation.CommandCode)
                {
                    case (int)OutputCommand.ACTIVATE:
                    {
                        _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                        {
                            SubscriptionList =
                                new SubscriptionListData
                                {
                                    SubscriptionList = new List<SubscriptionData>
                                    {
                                        new DoorAccessGrantedData
                                        {
                                            // The payload object holds only the cancellation Id,
                                            // and the failure code goes in ErrorCode. Which
                                            // outputs were targeted is not included.
                                            Id = (int) Subscription.CancelledActivateOutput
                                        }
                                    }
                                },
                            Context = sender,
                            ErrorCode = operation.ActionResult
                        });
                    }
                        break;
                    case (int)OutputCommand.DEACTIVATE:
                    {
                        _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                        {
                            SubscriptionList =
                                new SubscriptionListData
                                {
                                    SubscriptionList = new List<SubscriptionData>
                                    {
                                        new DoorAccessGrantedData
                                        {
                                            Id = (int) Subscription.CancelledDeactivateOutput
                                        }
                                    }
                                },
                            Context = sender,
                            ErrorCode = operation.ActionResult
                        });
                    }
                        break;
                    case (int)OutputCommand.TURN_OFF:
                    {
                        _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                        {
                            SubscriptionList =
                                new SubscriptionListData
                                {
                                    SubscriptionList = new List<SubscriptionData>
                                    {
                                        new DoorAccessGrantedData
                                        {
                                            Id = (int) Subscription.CancelledTurnOffOutput
                                        }
                                    }
                                },
                            Context = sender,
                            ErrorCode = operation.ActionResult
                        });
                    }
                        break;
                    case (int)OutputCommand.TURN_ON:
                    {
                        _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                        {
                            SubscriptionList =
                                new SubscriptionListData
                                {
                                    SubscriptionList = new List<SubscriptionData>
                                    {
                                        new DoorAccessGrantedData
                                        {
                                            Id = (int) Subscription.CancelledTurnOnOutput
                                        }
                                    }
                                },
                            Context = sender,
                            ErrorCode = operation.ActionResult
                        });
                    }
                        break;
                }
            }
        }

        #endregion

        #region panel times

        /// <summary>
        ///     Get the time from the panel update the status
        /// </summary>
        private async Task ScheduleGetPanelTimeAsync(TimeSpan pollingInterval)
        {
            // The polling interval is clamped from below. An interval shorter than
            // Constants.MinimumPollingIntervalMilliseconds is replaced by that minimum, so the
            // panel is not queried faster than it allows.
            int delay = Math.Max((int)pollingInterval.TotalMilliseconds, Constants.MinimumPollingIntervalMilliseconds);
            // Cancellation is checked only at the top of each pass, and the delay at the end takes
            // no token. A cancel therefore takes effect only after the current pass and its full
            // delay. There is no try/catch, so an exception from the handler ends the loop and
            // faults the returned task.
            while (!_cancellationTokenFactory.GetCancellationTokenSource().IsCancellationRequested)
            {
                IControlPanelOperationHandler operationHandler = _operationHandlerFactory.CreateNewControlPanelOperationHandler();
                GetPanelTimeOperation getPanelTimeOperation = new GetPanelTimeOperation();

                await operationHandler.HandleAsync(getPanelTimeOperation);

                // The panel's time text is used as a change token. It is compared with the
                // TransactionId of the token from GetNextToken, and a new control panel state is
                // published only when the two differ.
                var cpst = SdkStates.getInstance().ControlPanelState.GetNextToken();

                if (string.Compare(cpst.TransactionId,getPanelTimeOperation.SuccessData)!=0)
                {
                    Log.InfoFormat($"<{_sessionId}> - ScheduleGetPanelTimeAsync token update to: {getPanelTimeOperation.SuccessData}");
                    // The new time text is stored in the token before publishing, so the next pass
                    // with the same time takes the Debug branch and publishes nothing.
                    cpst.TransactionId = getPanelTimeOperation.SuccessData;

                    ControlPanelObserver cpo = new ControlPanelObserver();

                    // The state to publish is built from the local clock through a fresh
                    // ControlPanelObserver, not from the parsed panel time.
                    ControlPanelPublishableState stateToPublish = cpo.BuildStateUpdate(DateTime.Now);

                    SdkStates.getInstance().ControlPanelState.PublishState(stateToPublish);
                }
                else
                {
                    Log.DebugFormat($"<{_sessionId}> - ScheduleGetPanelTimeAsync: {getPanelTimeOperation.SuccessData}");
                }

                await Task.Delay(delay);
            }
        }

        #endregion

        #region cameras

        internal async Task MonitorCamerasAsync(TimeSpan pollingInterval)
        {
            // A cancellation during the delay in the error handler below is not thrown; the loop
            // then ends at its condition.
            do
            {
                try
                {
                    // Each pass refreshes camera addresses, then waits on the session token. Only
                    // TaskCanceledException ends the loop early. Any other exception, including
                    // other OperationCanceledException types, is logged at Info level and followed
                    // by the same delay.
                    await CheckCameraMetadata(SdkStates.getInstance().ControlPanelState.TransactionId);

                    await Task.Delay(pollingInterval, _cancellationTokenFactory.GetCancellationTokenSource().Token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Log.InfoFormat($"<{_sessionId}> - MonitorCamerasAsync - error {e.Message}");
                    await Task.Delay(pollingInterval, _cancellationTokenFactory.GetCancellationTokenSource().Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                }
            } while (!_cancellationTokenFactory.GetCancellationTokenSource().IsCancellationRequested);
        }

        /// <summary>
        /// Compare all the camera metadata objects from the card 
        /// with the ones currently in the cache.  Update and 
        /// trigger notifications if they are different.
        /// </summary>
        private async Task CheckCameraMetadata(int transactionNumber)
        {
            // Camera notifications take their transaction number from the singleton's
            // CameraAddressChangeNumber, turned into text here and parsed back to an int in
            // UpdateCamerasAsync.
            string transactionId = SdkStates.getInstance().CameraAddressChangeNumber.ToString();
            await UpdateCamerasAsync(transactionId);
        }

        /// <summary>
        /// The cache check runs first and returns the cameras whose cached address changed. Cameras
        /// with no address text are then filled from the panel, one at a time. Finally one
        /// notification is published carrying an entry per changed camera. It is published even
        /// when nothing changed, with an empty list.
        /// </summary>
        internal async Task UpdateCamerasAsync(string transactionId, [CallerMemberName] string sender = "NotSpecified")
        {
            CameraAddressState cs = null;

            var datalist = new List<SubscriptionData>();

            //We will use a single camera addressed notification for all changes
            CameraAddressesData cameraaddressdata = new CameraAddressesData
            {
                Id = (int) Subscription.CameraAddressing,
                transactionNumber = int.Parse(transactionId)
            };

            // The change list is taken before the text refresh below. Addresses fetched in this
            // pass therefore show up as changes only on a later pass.
            List<PublishableCameraAddressState> changedCas = CameraValidator.ValidateCache();

            // Cameras are numbered 1 through _features.NumberOfCameras inclusive.
            for (int camera_id = 1; camera_id <= _features.NumberOfCameras; camera_id++)
            {
                cs = SdkStates.getInstance().getCameraAddressState(camera_id);

                if (cs.Address == null || cs.Address.Length == 0)
                {
                    Log.Info($"<{_sessionId}> - Requesting Camera {camera_id} text from panel");
                    await cs.UpdateTextFromPanelAsync();
                }
            }

            // send a packet for each camera that changed
            foreach (PublishableCameraAddressState state in changedCas)
            {
                // For example, transactionId "17" with changes on cameras 3 and 8 gives two
                // entries. Both have the CameraAddressing Id and transactionNumber 17, each with
                // its own camera number and address.
                datalist.Add(new CameraAddressData
                {
                    Id = cameraaddressdata.Id,
                    transactionNumber = cameraaddressdata.transactionNumber,
                    CameraNumber = state.CameraNumber,
                    Address = state.Address
                });
            }

            _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
            {
                SubscriptionList =
                    new SubscriptionListData
                    {
                        SubscriptionList = datalist
                    },
                Context = sender,
                ErrorCode = (int) ActionResults.Success
            });
        }

        #endregion

        #region states

        /// <summary>
        ///     Monitor point states
        /// </summary>
        internal async Task MonitorPointStatesAsync(TimeSpan pollingInterval)
        {
            do
            {
                try
                {
                    // PointChangeNumber is read here, but UpdatePointStatesAsync also refreshes it
                    // from the panel at its start. Each pass therefore works from the panel's
                    // current number.
                    await UpdatePointStatesAsync(SdkStates.getInstance().PointChangeNumber.ToString());

                    await Task.Delay(pollingInterval, _cancellationTokenFactory.GetCancellationTokenSource().Token);
                }
                catch (OperationCanceledException)
                {
                    // We assume it was user-initiated.
                    break;
                }
                catch (Exception e)
                {
                    Log.InfoFormat($"<{_sessionId}> - MonitorPointStatesAsync - error {e.Message}");
                    await Task.Delay(pollingInterval, _cancellationTokenFactory.GetCancellationTokenSource().Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                }
            } while (!_cancellationTokenFactory.GetCancellationTokenSource().IsCancellationRequested);
        }

        /// <summary>
        /// Each pass first stores the panel's highest point change number in the singleton. It then
        /// reads the panel's current transaction number, which becomes the upper bound.
        /// Validator.ValidateCache compares points from the lower bound through the current number
        /// and returns those whose cached state differs. Each returned point is published
        /// individually through its own cached PointState, not through
        /// _transport.NotifySubscribers.
        /// </summary>
        public async Task UpdatePointStatesAsync(string transactionId, [CallerMemberName] string sender = "NotSpecified")
        {
            GetHighestChangeNumberFunction getPointHighestChangeNumberFunction = new GetHighestChangeNumberFunction(_operationHandlerFactory, SubscriptionEntityType.POINT);
            var pointHighestChangeNumber = await getPointHighestChangeNumberFunction.ExecuteAsync();
            SdkStates.getInstance().PointChangeNumber = pointHighestChangeNumber;

            PointObserver obs = new PointObserver();
            var datalist = new List<SubscriptionData>();
            int lastChangeNumberOnPanel = 0;
            int firstChangeNumberOnPanel = 0;
            // The POINTS_HAVE_TEXT_CRCS feature bit is read from the panel characteristics map and
            // passed to TransactionIdOperation, which then reads the panel's current transaction
            // number.
            EPanelCharacteristic ePanelCharacteristic =
                SdkStates.getInstance()
                    .PanelCharacteristicsMap.IsFeatureBitEnabled(EPanelCharacteristic
                        .E_PANEL_CHARACTERISTIC_POINTS_HAVE_TEXT_CRCS);
            TransactionIdOperation transactionIdOperation = new TransactionIdOperation(ePanelCharacteristic);
            await OperationFactory.CreateNewControlPanelOperationHandler().HandleAsync(transactionIdOperation);

            lastChangeNumberOnPanel = transactionIdOperation.TransactionIdNumber;
            // firstChangeNumberOnPanel stays 0 for panels that support legacy events without card
            // integration. For example, with a panel transaction of 250, the legacy case validates
            // from 0 to 250, and the other case from 250 to 250, which the comment below explains.
            if (_features.IsSecurityCardControlCenterIntegrationSupported || !_features.SupportsLegacyEvents)
            {
                firstChangeNumberOnPanel = lastChangeNumberOnPanel;
               /* While the panel transaction id increments for every state change,
                 * it is impossible to know the last transaction number for each point.
                 * If we start at the current transaction number and iterate until we
                 * reach the same transaction number, we will iterate through every
                 * point, regardless of its last transaction number.  This will catch
                 * all state changes during the polling interval, and guarantee that
                 * notifications are fired.  The only downside to this approach is
                 * it could have to query up to 8k points every polling interval.*/
            }
            // send a packet for each point that changed
            foreach (PublishablePointState state in Validator.ValidateCache(
                firstChangeNumberOnPanel,
                _features.NumberOfPoints,
                lastChangeNumberOnPanel,
                true))
            {
                // Each changed point first refreshes its card status. The refreshed status, not
                // the cached one, decides whether the point is published.
                var newCardPointState = await state.UpdateCardStatusAsync();
                if (newCardPointState != PointStatus.UNINIT)
                {
                    // SDK-285: "if the card is disconnected or removed, we don't want to notify any point changes"
                    // This is expressed using "UNINIT" in the data being fed to this function.                    
                    var publishablepointstates = obs.BuildStateUpdate(state);
                    // The state is published through the singleton's PointState for the same Id,
                    // so the cached point and its subscribers see the same update.
                    SdkStates.getInstance().getPointState(state.Id).PublishState(publishablepointstates);
                }
            }
        }

        /// <summary>
        ///     Monitor output states
        /// </summary>
        internal async Task MonitorOutputStatesAsync(TimeSpan pollingInterval)
        {
            // Missing output text is fetched once, before polling starts and outside the try. An
            // exception there ends the method before any state is polled.
            await CheckOutputText();
            do
            {
                try
                {
                    // Each pass polls output states and then waits on the session token. An
                    // OperationCanceledException from either call ends the loop, and other
                    // exceptions are logged before a delay that ignores cancellation.
                    await UpdateOutputStatesAsync(SdkStates.getInstance().OutputChangeNumber.ToString());

                    await Task.Delay(pollingInterval, _cancellationTokenFactory.GetCancellationTokenSource().Token);
                }
                catch (OperationCanceledException)
                {
                    // We assume it was user-initiated.
                    break;
                }
                catch (Exception e)
                {
                    Log.InfoFormat($"<{_sessionId}> - MonitorOutputStatesAsync - error {e.Message}");
                    await Task.Delay(pollingInterval, _cancellationTokenFactory.GetCancellationTokenSource().Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                }
            } while (!_cancellationTokenFactory.GetCancellationTokenSource().IsCancellationRequested);
        }

        private async Task CheckOutputText()
        {
            // Outputs are numbered from OnBoardOutputStartNumber for NumberOfOutputs entries. A
            // start of 1 with 4 outputs checks 1 to 4, and a start of 0 checks 0 to 3. The start
            // is re-read from the singleton on each iteration.
            for (int i = SdkStates.getInstance().OnBoardOutputStartNumber;
                i < SdkStates.getInstance().OnBoardOutputStartNumber + _features.NumberOfOutputs;
                i++)
            {
                OutputState os = SdkStates.getInstance().getOutputState(i);

                // Only outputs with null or empty text are requested from the panel, so outputs
                // that already have text are left unchanged.
                if ((os.Text == null) || (os.Text.Length == 0))
                {
                    Log.Info($"<{_sessionId}> - Requesting Output {i} text from panel");
                    await os.UpdateOutputTextAsync();
                }
            }
        }

        internal async Task UpdateOutputStatesAsync(string transactionId)
        {
            OutputObserver cs = new OutputObserver();
            List<SubscriptionData> datalist = new List<SubscriptionData>();
            // The output ids to poll come from the panel on each pass, not from
            // _features.NumberOfOutputs. An empty id list is only logged, and the method still
            // publishes an empty notification below.
            ControlPanelIds controlpanelids = await _operationHandlerFactory.CreateNewControlPanelOperationHandler().HandleAsync(new ControlPanelIdsOperation());
            int idcount = controlpanelids.OutputIds.Count;
            if (idcount == 0)
            {
                Log.Info($"<{_sessionId}> - No OutputIds available!!");
            }
            var poLockFlag = new Object();
            lock (poLockFlag)
                {
                foreach (int outputID in controlpanelids.OutputIds)
                {
                    OutputState os = SdkStates.getInstance().getOutputState(outputID);
                    // Outputs without text are skipped and logged instead of polled. A status
                    // change on such an output is therefore not reported until its text is
                    // present.
                    if (!string.IsNullOrEmpty(os.Text))
                    {
                        // send a packet for each output that changed
                        if (os.UpdateStatusAsync().Result == 1) {
                            // The cached output publishes first. The entry's action then comes
                            // from the published state, while Id and transaction number come from
                            // the fresh observer's State.
                            PublishableOutputState state = os.PublishState(os.BuildStateUpdate());

                            datalist.Add(new OutputData {
                                Id = cs.State.Id,
                                transactionNumber = cs.State.TransactionId,
                                OutputNumber = os.Id,
                                OutputAction = state.OutputAction
                            });
                        }
                    }
                    else
                    {
                        Log.Info($"<{_sessionId}> - Out of OutputIds!!!");
                    }
                }
            }
            // A single notification is sent for each pass, with context "OutputStateMonitor", even
            // when no output changed.
            _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
            {
                SubscriptionList =
                    new SubscriptionListData
                    {
                        SubscriptionList = datalist
                    },
                Context = "OutputStateMonitor",
                ErrorCode = (int)ActionResults.Success
            });
        }

        /// <summary>
        ///     Monitor arm states
        /// </summary>
        internal async Task MonitorAreaStatesAsync(TimeSpan pollingInterval, int metadataRetrievalFactor)
        {
            // The delay is clamped to Constants.MinimumPollingIntervalMilliseconds as in the panel
            // time loop. delayCounter counts passes from 1 up to metadataRetrievalFactor. The pass
            // where it equals the factor runs a full area update, and the other passes only check
            // alarm changes.
            int delay = Math.Max((int)pollingInterval.TotalMilliseconds, Constants.MinimumPollingIntervalMilliseconds);
            int delayCounter = 1;
            string transactionId;
            do
            {
                try
                {
                    transactionId = SdkStates.getInstance().AreaChangeNumber.ToString();
                    // With a factor of 3, passes 1 and 2 only check alarms, pass 3 runs the full
                    // update, and the counter then returns to 1. A factor of 1 makes every pass a
                    // full update. A factor of 0 or less never equals the counter, so the full
                    // update never runs.
                    if (delayCounter == metadataRetrievalFactor)
                    {
                        await UpdateAreaStatesAsync(transactionId);
                    }
                    else
                    {
                        //no metadata, just the alarm changes
                        bool monitorLive = SdkStates.getInstance().CardIsReady && _transport.GetTransportStatus() == ClientConnectionStatus.Connected;
                        // Alarm checks are skipped unless the card is ready and the transport
                        // reports Connected. A skipped pass still advances the counter.
                        if (monitorLive)
                        {
                            await CheckAreaStatesAsync(transactionId);
                        }
                    }
                    //non-blocking delay
                    await Task.Run(async () => { await Task.Delay(delay); });

                    // The counter is advanced only after a successful pass. If an exception
                    // occurs, the same pass number is retried after the error delay.
                    if (delayCounter >= metadataRetrievalFactor)
                        delayCounter = 1;
                    else
                        delayCounter += 1;
                }
                catch (OperationCanceledException)
                {
                    // We assume it was user-initiated.
                    break;
                }
                catch (Exception ex)
                {
                    Log.InfoFormat($"<{_sessionId}> - MonitorAreaStatesAsync - error {ex.Message}");
                    //non-blocking delay
                    await Task.Run(async () => { await Task.Delay(delay); });
                }
            } while (!_cancellationTokenFactory.GetCancellationTokenSource().IsCancellationRequested);
        }

        /// <summary>
        ///     Monitor panel states, sends notification
        /// </summary>
        internal async Task MonitorPanelStatesAsync(TimeSpan pollingInterval, int metadataRetrievalFactor)
        {
            // This loop also clamps its delay to the minimum, and uses the same counter cycle as
            // the area loop. Every pass compares the panel state, and every
            // metadataRetrievalFactor-th pass also runs a full area update.
            int delay = Math.Max((int)pollingInterval.TotalMilliseconds, Constants.MinimumPollingIntervalMilliseconds);
            // The baseline starts as a default PanelState. On the first pass, any panel value that
            // differs from those defaults is reported as a change.
            PanelState currentPanelState = new PanelState();
            int delayCounter = 1;
            do
            {
                try
                {
                    var transactionId = SdkStates.getInstance().ControlPanelState.TransactionId.ToString();
                    // The returned state becomes the baseline for the next pass. If an exception
                    // occurs, the previous baseline is kept and compared again.
                    currentPanelState = await UpdatePanelStateAsync(currentPanelState, transactionId);

                    if (delayCounter == metadataRetrievalFactor)
                    {
                        await UpdateAreaStatesAsync(SdkStates.getInstance().AreaChangeNumber.ToString());
                    }

                    //non-blocking delay
                    await Task.Run(async () => { await Task.Delay(delay); });

                    if (delayCounter >= metadataRetrievalFactor)
                        delayCounter = 1;
                    else
                        delayCounter += 1;
                }
                catch (OperationCanceledException)
                {
                    // We assume it was user-initiated.
                    break;
                }
                catch (Exception ex)
                {
                    Log.InfoFormat($"<{_sessionId}> - MonitorPanelStatesAsync - error {ex.Message}");
                    //non-blocking delay
                    await Task.Run(async () => { await Task.Delay(delay); });
                }
            } while (!_cancellationTokenFactory.GetCancellationTokenSource().IsCancellationRequested);
        }

        /// <summary>
        ///     Update panel state in order to intiate a change notification.
        /// </summary>
        internal async Task<PanelState> UpdatePanelStateAsync(PanelState currentPanelState, string transactionId, [CallerMemberName] string sender = "NotSpecified")
        {
            // A fresh state is built from the local clock through a new ControlPanelObserver. Its
            // panel status, alarm status and uptime are compared with the caller's baseline. If
            // any one differs, the state is published to the singleton's ControlPanelState and a
            // single ControlPanelData notification is sent. The fresh values are always returned,
            // so the baseline moves forward even when nothing was published.
            PanelState newPanelState;

            PanelStatus panelState = currentPanelState.PanelState;
            AlarmStatus alarmState = currentPanelState.AlarmState;
            System.TimeSpan uptime = currentPanelState.Uptime;

            ControlPanelObserver cs = new ControlPanelObserver();
            PublishableState state = cs.BuildStateUpdate(DateTime.Now);

            var datalist = new List<SubscriptionData>();

            if ((state.PanelState.PanelState != panelState) || (state.PanelState.AlarmState != alarmState) ||
                (state.PanelState.Uptime != uptime))
            {
                // Publishing to the cached control panel state happens before the subscriber
                // notification, so listeners reading the cache see the new state.
                SdkStates.getInstance().ControlPanelState.PublishState(state);

                datalist.Add(new ControlPanelData
                {
                    Id = cs.State.Id,
                    transactionNumber = cs.State.TransactionId,
                    PanelState = state.PanelState.PanelState,
                    AlarmState = state.PanelState.AlarmState,
                    Uptime = state.PanelState.Uptime
                });

                _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
                {
                    SubscriptionList =
                        new SubscriptionListData
                        {
                            SubscriptionList = datalist
                        },
                    Context = sender,
                    ErrorCode = (int)ActionResults.Success
                });
            }

            // The new baseline is copied from the fresh state field by field, whether or not a
            // change was detected.
            newPanelState = new PanelState(state.PanelState.PanelState,
                state.PanelState.AlarmState,
                state.PanelState.Uptime);

            return newPanelState;
        }

        #endregion

        #region doors

        internal async Task MonitorDoorStatesAsync(TimeSpan pollingInterval)
        {
            // Door text is loaded once before polling starts and outside the try, so an exception
            // there ends the method.
            await CheckDoorText();
            do
            {
                try
                {
                    // Only TaskCanceledException ends this loop early. Any other exception is
                    // logged at Info level and followed by a delay that does not throw on
                    // cancellation.
                    await UpdateDoorStatesAsync(SdkStates.getInstance().DoorChangeNumber.ToString());
                    await Task.Delay(pollingInterval, _cancellationTokenFactory.GetCancellationTokenSource().Token);
                }
                catch (TaskCanceledException)
                {
                    // We assume it was user-initiated.
                    break;
                }
                catch (Exception e)
                {
                    Log.InfoFormat($"<{_sessionId}> - MonitorDoorStatesAsync - error {e.Message}");
                    await Task.Delay(pollingInterval, _cancellationTokenFactory.GetCancellationTokenSource().Token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
                }
            } while (!_cancellationTokenFactory.GetCancellationTokenSource().IsCancellationRequested);
        }

        /// <summary>
        ///     pull all the door texts from the panel and put them away
        /// </summary>
        private async Task CheckDoorText()
        {
            // Doors are numbered 1 through _features.NumberOfDoors inclusive. Only doors with null
            // or empty text are requested, one at a time.
            for (int DoorIndex = 1; DoorIndex <= _features.NumberOfDoors; DoorIndex++)
            {
                DoorState ds = SdkStates.getInstance().getDoorState(DoorIndex);

                if ((ds.Text == null) || (ds.Text.Length == 0))
                {
                    Log.Info($"<{_sessionId}> - Requesting Door {DoorIndex} text from panel");
                    await ds.UpdateTextFromPanelAsync();
                }
            }
        }

        /// <summary>
        /// Each pass reads three maps from the panel in sequence: schedule, current mode and
        /// current state, each keyed by door number. It then compares every door with its cached
        /// DoorState and sends one batch notification with context "DoorState". The batch is sent
        /// even when empty.
        /// </summary>
        internal async Task UpdateDoorStatesAsync(string transactionId, [CallerMemberName] string sender = "NotSpecified")
        {
            DoorState ds = null;
            DoorObserver cs = new DoorObserver();
            Dictionary<int, DoorScheduleMode> doorSchedule = null;
            Dictionary<int, DoorCurrentModes> DoorCurrentModes = null;
            Dictionary<int, DoorCurrentState> DoorCurrentStatus = null;
            List<SubscriptionData> datalist = new List<SubscriptionData>();

            Log.Info($"<{_sessionId}> - Getting door states ");
            var getDoorScheduleFunction = new GetDoorScheduleFunction(_operationHandlerFactory);
            var getDoorCurrentMode = new GetDoorCurrentMode(_operationHandlerFactory);
            var getDoorCurrentState = new GetDoorCurrentStateFunction(_operationHandlerFactory);

            // Each map must contain every door number from 1 to NumberOfDoors. A missing key makes
            // the Dictionary indexer throw KeyNotFoundException, which ends this pass before
            // anything is published.
            doorSchedule = await getDoorScheduleFunction.ExecuteAsync();
            DoorCurrentModes = await getDoorCurrentMode.ExecuteAsync();
            DoorCurrentStatus = await getDoorCurrentState.ExecuteAsync();

            // Entries are added in ascending door order, and within a door in the order mode,
            // state, schedule.
            for (int DoorIndex = 1; DoorIndex <= _features.NumberOfDoors; DoorIndex++)
            {
                ds = SdkStates.getInstance().getDoorState(DoorIndex);
                
                // Mode, state and schedule are compared independently. A door whose mode and state
                // both changed in the same poll produces two DoorData entries, each carrying the
                // door number and only the field that changed.
                if (DoorCurrentModes[DoorIndex] != ds.CurrentMode)
                {
                    Log.InfoFormat($"<{_sessionId}> - UDSTATE - updating door {DoorIndex} mode from {ds.CurrentMode}  to {DoorCurrentModes[DoorIndex]}");
                    // The cached field is updated before publishing, so the cache already matches
                    // the panel and the next pass does not report the same change again.
                    ds.CurrentMode = DoorCurrentModes[DoorIndex];

                    PublishableState publishableDoorState = ds.PublishState(cs.BuildStateUpdate());
                    datalist.Add(new DoorData
                    {
                        Id = cs.State.Id,
                        transactionNumber = cs.State.TransactionId,
                        DoorNumber = DoorIndex,
                        ModeCode = publishableDoorState.ModeCode
                    });
                }
                if (DoorCurrentStatus[DoorIndex] != ds.CurrentState)
                {
                    Log.InfoFormat($"<{_sessionId}> - UDSTATE - updating door {DoorIndex} status from {ds.CurrentState}  to {DoorCurrentStatus[DoorIndex]}");
                    ds.CurrentState = DoorCurrentStatus[DoorIndex];

                    PublishableState publishableDoorState = ds.PublishState(cs.BuildStateUpdate());
                    datalist.Add(new DoorData
                    {
                        Id = cs.State.Id,
                        transactionNumber = cs.State.TransactionId,
                        DoorNumber = DoorIndex,
                        StateCode = publishableDoorState.StateCode
                    });
                }
                // A changed schedule produces its own entry carrying only ScheduleNumber, in the
                // same way as mode and state.
                if (doorSchedule[DoorIndex] != ds.CurrentSchedule)
                {
                    Log.InfoFormat($"<{_sessionId}> - UDSTATE - updating door {DoorIndex} schedule from {ds.CurrentSchedule} to {doorSchedule[DoorIndex]}");
                    ds.CurrentSchedule = doorSchedule[DoorIndex];

                    PublishableState publishableDoorState = ds.PublishState(cs.BuildStateUpdate());
                    datalist.Add(new DoorData
                    {
                        Id = cs.State.Id,
                        transactionNumber = cs.State.TransactionId,
                        DoorNumber = DoorIndex,
                        ScheduleNumber = publishableDoorState.ScheduleNumber
                    });
                }
            }
            _transport.NotifySubscribers(new SdkClientSubscriptionDataEventArgs
            {
                SubscriptionList =
                    new SubscriptionListData
                    {
                        SubscriptionList = datalist
                    },
                Context = "DoorState",
                ErrorCode = (int)ActionResults.Success
            });
        }

        #endregion
    }
}
