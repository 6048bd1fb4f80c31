/*
 * Gets a reply queue, builds a characteristics service to pick the command format, builds the
 * subscription command and attaches the queue to it, sends it through the shared request queue,
 * then awaits a single reply on that queue. Any reply that is not Success ends in an exception.
 * Each wait asks the token factory for its own cancellation token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.FeatureBits;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
	/// <summary>
	/// Registers for panel events, using the highest command format the panel reports for the
	/// register-for-indications command, and completes only when the panel confirms with
	/// Success.
	/// </summary>
	internal class SetSubscriptionsOperationHandler : IOperationHandler<SetSubscriptionsOperation> {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SetSubscriptionsOperationHandler).FullName);
		private readonly ICommandFactory _commandFactory;
		private readonly IRequestQueue<ICommand> _requestQueue;
		private readonly ICancellationTokenFactory _cancellationTokenFactory;
		private readonly IReplyQueueFactory _replyQueueFactory;
	    private readonly IPanelCharacteristicsServiceFactory _panelCharacteristicsServiceFactory;

	    public SetSubscriptionsOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
			ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory,
			IPanelCharacteristicsServiceFactory panelCharacteristicsServiceFactory) {
			_commandFactory = commandFactory;
			_requestQueue = requestQueue;
			_cancellationTokenFactory = cancellationTokenFactory;
			_replyQueueFactory = replyQueueFactory;
		    _panelCharacteristicsServiceFactory = panelCharacteristicsServiceFactory;
		}

		public async Task HandleAsync(SetSubscriptionsOperation operation) {
            var replyQueue = _replyQueueFactory.GetReplyQueue();
		    // A characteristics service is made and awaited on every call, before the command is
		    // built, because the format depends on it.
		    var panelCharacteristicsService = await _panelCharacteristicsServiceFactory.Make();

		    // Max picks the largest format number listed for the command; for example, listed
		    // formats 1, 2 and 4 give 4.
		    var formatNumber = panelCharacteristicsService.GetSupportedFormatsForCommand(CommandCodes.AREX_COMMAND_REGISTER_FOR_INDICATIONS)
		        .Max(x => x.FormatNumber);

            Log.Info("Making SetSubscriptionCommand");
            var command = _commandFactory.MakeSetSubscriptionsCommand(operation.RequestedEvents, formatNumber);

			Log.Info($"<{command.SessionId}> Handle SetSubscriptionsOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            
			// The queue must be attached before sending, because the reply is read from the queue
			// on the command.
			command.ReplyQueue = replyQueue;
			await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

			var response = await command.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

			// A missing result has nothing to cast to ActionResults, so it is raised as a plain
			// Exception instead of OperationFailedException.
			if (response.ActionResult == null) {
                throw new Exception($"<{command.SessionId}> ActionResult not set.");
			}
			// Only Success counts as success; other results carry the session id and the
			// requested events.
			if (response.ActionResult != Sdk.Interfaces.ActionResults.Success) {
				throw new OperationFailedException((Sdk.Interfaces.ActionResults)response.ActionResult, $"<{command.SessionId}> {operation}");
			}
		}
	}
}
