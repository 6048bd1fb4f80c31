/*
 * Defines command-style handlers that carry out an action and return only a Task with no result,
 * unlike the function handlers. The factory creates a new handler for each operation type:
 * subscriptions, area arming and watch mode, doors, outputs, point bypass and unbypass, time,
 * session termination, bells, sensor resets, reports, and adding, updating or deleting panel
 * users.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Operations;

namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    internal interface IOperationHandlerFactory {
        IOperationHandler<CycleSubscriptionsOperation> CreateNewCycleSubscriptionsOperationHandler();
        IOperationHandler<AreaOperation> CreateNewAreaOperationHandler();
        IOperationHandler<SetWatchModeStateOperation> CreateNewSetWatchModeStateOperationHandler();
        IOperationHandler<DoorOperation> CreateNewDoorOperationHandler();
        IOperationHandler<OutputOperation> CreateNewOutputOperationHandler();
        IOperationHandler<BypassPointsOperation> CreateNewBypassPointsOperationHandler();
        IOperationHandler<UnbypassPointsOperation> CreateNewUnbypassPointsOperationHandler();
        IOperationHandler<SetTimeOperation> CreateNewSetTimeOperationHandler();
        IOperationHandler<TerminateSessionOperation> CreateNewTerminateSessionOperationHandler();
        IOperationHandler<SilenceBellsOperation> CreateNewSilenceBellsOperationHandler();
        IOperationHandler<ActivateBellsOperation> CreateNewActivateBellsOperationHandler();
        IOperationHandler<ResetSensorsOperation> CreateNewResetSensorsOperationHandler();
        IOperationHandler<SendReportOperation> CreateNewSendReportOperationHandler();
        IOperationHandler<SetSubscriptionsOperation> CreateNewSetSubscriptionsOperationHandler();
        IOperationHandler<AddPanelUserOperation> CreateNewAddPanelUserOperationHandler();
        IOperationHandler<UpdatePanelUserOperation> CreateNewUpdatePanelUserOperationHandler();
        IOperationHandler<DeletePanelUserOperation> CreateNewDeletePanelUserOperationHandler();
    }

    /// <summary>
    /// Contravariant in TOperation and unconstrained, so any type can serve as an operation.
    /// </summary>
    public interface IOperationHandler<in TOperation> {
        Task HandleAsync(TOperation operation);
    }
}
