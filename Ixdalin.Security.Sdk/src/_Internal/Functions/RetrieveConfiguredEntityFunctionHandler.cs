/*
 * Fetches the list of configured entities of one kind (area, camera, door, output or point) in one
 * round trip over the shared command queues. HandleAsync gets a reply queue, builds the matching
 * command and stamps it with that queue and the caller's transaction id. It then sends the command
 * on the request queue and waits on the reply queue for the returned command. A failed action
 * result is wrapped straight into a ConfiguredItemsReply without decoding. On success the
 * command's decoded reply is returned as it is.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
  internal class RetrieveConfiguredEntityFunctionHandler : IFunctionHandler<RetrieveConfiguredEntitiesFunction, ConfiguredItemsReply>
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(RetrieveAreaStatesFunctionHandler));
    private readonly ICommandFactory _commandFactory;
    private readonly IRequestQueue<ICommand> _requestQueue;
    private readonly ICancellationTokenFactory _cancellationTokenFactory;
    private readonly IReplyQueueFactory _replyQueueFactory;

    public RetrieveConfiguredEntityFunctionHandler(ICommandFactory commandFactory,
                                                   IRequestQueue<ICommand> requestQueue,
                                                   ICancellationTokenFactory cancellationTokenFactory,
                                                   IReplyQueueFactory replyQueueFactory)
    {
      _commandFactory = commandFactory;
      _requestQueue = requestQueue;
      _cancellationTokenFactory = cancellationTokenFactory;
      _replyQueueFactory = replyQueueFactory;
    }

    public async Task<ConfiguredItemsReply> HandleAsync(RetrieveConfiguredEntitiesFunction function)
    {
      // The reply queue is fetched first so its number can be logged and attached to the command.
      // The same queue is read after the send.
      var replyQueue = _replyQueueFactory.GetReplyQueue();
      Log.Info($"[{function.TransactionId}]: Handle RetrieveConfiguredEntitiesFunction {function.EntityTextType} with ReplyQueue [{replyQueue.QueueNumber}]");
      // An unsupported entity kind throws here, so nothing is sent and no reply is awaited.
      ICommand configuredEntitiesCommand = GetConfiguredEntitiesCommand(function.EntityTextType);
      // The reply queue travels with the command, which is how the answer is routed back to this
      // handler's queue.
      configuredEntitiesCommand.ReplyQueue = replyQueue;
      configuredEntitiesCommand.TransactionId = function.TransactionId;

      Log.Info($"[{function.TransactionId}]: {configuredEntitiesCommand.CommandDescription}: Sending to Request queue");
      // The send and the receive each ask the factory for a cancellation token separately.
      await _requestQueue.SendAsync(configuredEntitiesCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

      // Whatever command arrives first on this reply queue is taken as the answer to the request
      // just sent.
      ICommand command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
      Log.Info($"[{function.TransactionId}]: {command.CommandDescription} result: {command.ActionResult}");
      // On failure the reply is built from the returned command itself, so no decoding is
      // attempted.
      if (command.ActionResult != ActionResults.Success)
        return new ConfiguredItemsReply(command);

      var reply = await command.DecodeReply().ConfigureAwait(false) as ConfiguredItemsReply;
      Log.Info($"[{function.TransactionId}]: Found configured {function.EntityTextType}: {String.Join(",", reply.ConfiguredItems.ToArray())}");

      return reply;
    }

    /// <summary>
    /// Maps the entity kind onto a factory method; for example, Door gives
    /// MakeConfiguredDoorsCommand. Any other enum value throws InvalidOperationException.
    /// </summary>
    private ICommand GetConfiguredEntitiesCommand(EntityTextTypes functionEntityTextType)
    {
      switch (functionEntityTextType)
      {
        case EntityTextTypes.Area:
          return _commandFactory.MakeConfiguredAreasCommand();
        case EntityTextTypes.Camera:
          return _commandFactory.MakeConfiguredCamerasCommand();
        case EntityTextTypes.Door:
          return _commandFactory.MakeConfiguredDoorsCommand();
        case EntityTextTypes.Output:
          return _commandFactory.MakeConfiguredOutputsCommand();
        case EntityTextTypes.Point:
          return _commandFactory.MakeConfiguredPointsCommand();
        default:
          throw new InvalidOperationException($"{functionEntityTextType} is not supported");
      }
    }
  }
}
