/*
 * Fetches the panel's configured users in one round trip. It builds the users command, attaches a
 * reply queue and the transaction id, sends it on the request queue and waits for the returned
 * command on the reply queue. A ConfiguredUsersReply is built from the returned command in every
 * case. Only on success is the payload decoded as a ConfiguredItemsReply and its items copied into
 * NewConfiguredPanelUsers.
 */
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
  internal class RetrieveConfiguredUsersFunctionHandler : IFunctionHandler<RetrieveConfiguredUsersFunction, ConfiguredUsersReply>
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof (RetrieveConfiguredUsersFunctionHandler));
    private readonly ICommandFactory _commandFactory;
    private readonly IRequestQueue<ICommand> _requestQueue;
    private readonly ICancellationTokenFactory _cancellationTokenFactory;
    private readonly IReplyQueueFactory _replyQueueFactory;

    public RetrieveConfiguredUsersFunctionHandler(ICommandFactory commandFactory,
                                                  IRequestQueue<ICommand> requestQueue,
                                                  ICancellationTokenFactory cancellationTokenFactory,
                                                  IReplyQueueFactory replyQueueFactory)
    {
      _commandFactory = commandFactory;
      _requestQueue = requestQueue;
      _cancellationTokenFactory = cancellationTokenFactory;
      _replyQueueFactory = replyQueueFactory;
    }

    public async Task<ConfiguredUsersReply> HandleAsync(RetrieveConfiguredUsersFunction function)
    {
      var replyQueue = _replyQueueFactory.GetReplyQueue();
      var command = _commandFactory.MakeConfiguredPanelUsersCommand();
      Log.Info($"[{function.TransactionId}]: <{command.SessionId}> Handle RetrieveConfiguredUsersFunction with ReplyQueue [{replyQueue.QueueNumber}]");
      command.ReplyQueue = replyQueue;
      command.TransactionId = function.TransactionId;
      Log.Info($"[{command.TransactionId}]: <{command.SessionId}> Sending to {command.CommandDescription} Request queue");
      await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

      // The variable now holds the received command, so later log lines take TransactionId and
      // SessionId from the returned command.
      command = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
      
      // The reply is created before the result check so that a failure returns it with no users
      // filled in.
      var reply = new ConfiguredUsersReply(command);

      if (command.ActionResult != ActionResults.Success) return reply;

      // Decoding produces the same ConfiguredItemsReply type that the entity handler returns. Here
      // only its items are kept and moved into the users reply.
      var configuredPanelUsers = (await command.DecodeReply().ConfigureAwait(false) as ConfiguredItemsReply).ConfiguredItems;
      Log.Info($"[{command.TransactionId}]: <{command.SessionId}> Found configured panel users: {string.Join(",", configuredPanelUsers)}");
      reply.NewConfiguredPanelUsers = configuredPanelUsers;

      return reply;
    }
  }
}
