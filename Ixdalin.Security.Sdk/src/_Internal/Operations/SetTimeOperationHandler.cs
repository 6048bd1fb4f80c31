/*
 * Builds a set-time command from the operation's DateTime, attaches a fresh reply queue, sends it
 * through the shared request queue and awaits one reply on that queue. A missing result raises a
 * plain Exception, and any result other than Success raises OperationFailedException.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Exceptions;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Operations
{
	/// <summary>
	/// Sets the panel clock and completes only when the panel answers with Success; any
	/// other answer becomes an exception.
	/// </summary>
	internal class SetTimeOperationHandler : IOperationHandler<SetTimeOperation> {
		private static readonly ILog Log = LogManager.GetLogger(typeof(SetTimeOperationHandler).FullName);
		private readonly ICommandFactory _commandFactory;
		private readonly IRequestQueue<ICommand> _requestQueue;
		private readonly ICancellationTokenFactory _cancellationTokenFactory;
		private readonly IReplyQueueFactory _replyQueueFactory;

		public SetTimeOperationHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
			ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory) {
			_commandFactory = commandFactory;
			_requestQueue = requestQueue;
			_cancellationTokenFactory = cancellationTokenFactory;
			_replyQueueFactory = replyQueueFactory;
		}

		public async Task HandleAsync(SetTimeOperation operation)
		{
			var replyQueue = _replyQueueFactory.GetReplyQueue();

			var command = _commandFactory.MakeSetPanelTimeCommand(operation.DateTime);
            
			Log.Info($"<{command.SessionId}> Handle SetTimeOperation with ReplyQueue [{replyQueue.QueueNumber}]");
            
			// Attaching the queue before SendAsync is what lets ReceiveAsync below read the reply
			// from command.ReplyQueue.
			command.ReplyQueue = replyQueue;
			await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

			// A fresh token is fetched for this wait rather than reusing the one from the send.
			var response = await command.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

			if (response.ActionResult == null) {
                throw new Exception($"<{command.SessionId}> ActionResult not set.");
			}
			// Only Success counts as success; other results carry the session id and the
			// request text.
			if (response.ActionResult != Sdk.Interfaces.ActionResults.Success) {
				// SetTimeOperation does not override ToString, so the message carries the type's
				// full name after the session id, not the time that was sent.
				throw new OperationFailedException((Sdk.Interfaces.ActionResults)response.ActionResult, $"<{command.SessionId}> {operation}");
			}
		}
	}
}
