/*
 * Fetches the text of one entity. It builds the text command for the requested type, number and
 * language, then sends it on the shared request queue with this handler's reply queue attached. It
 * then waits for the next message on that queue and decodes it as an EntityTextReply. Before
 * returning, it replaces the reply's cached text with the text the caller already held. The reply
 * queue and cancellation token are taken once in the constructor and reused on each call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class EntityTextFunctionHandler : IFunctionHandler<EntityTextFunction, EntityTextReply>
    {
        private static readonly ILog Log =
            LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.EntityTextFunctionHandler");

        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly IReplyQueue<ICommand> _replyQueue;
        private readonly ICommandFactory _commandFactory;
        private readonly CancellationToken _cancellationToken;

        public EntityTextFunctionHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationToken = cancellationTokenFactory.GetCancellationToken();
            _replyQueue = replyQueueFactory.GetReplyQueue();
        }

        public async Task<EntityTextReply> HandleAsync(EntityTextFunction function)
        {
            // User has no case in GetEntityTextCommand, so a User request throws ArgumentException
            // straight to the caller, since nothing in this method catches it.
            var command = GetEntityTextCommand(function.EntityTextType, function.EntityNumber, function.Language);

            Log.Info($"<{command.SessionId}> Handle EntityTextFunction: {function} with ReplyQueue [{_replyQueue.QueueNumber}]");
            Log.Info($"<{command.SessionId}> Request text for {function.EntityTextType} {function.EntityNumber} language = {function.Language}");
            command.ReplyQueue = _replyQueue;
            // Cancelling the stored token surfaces as an exception from the send or the receive,
            // and neither is caught here.
            await _requestQueue.SendAsync(command, _cancellationToken).ConfigureAwait(false);
            // This takes the next item on this handler's reply queue as the answer. It relies on
            // only one request being outstanding on the queue.
            // From here on, the session id and decoding come from the reply command, not the
            // request.
            command = await _replyQueue.ReceiveAsync(_cancellationToken).ConfigureAwait(false);
            // When the decoded reply is not an EntityTextReply, the cast gives null and the log
            // line below throws NullReferenceException when it reads CachedText.
            var entityTextReply = (await command.DecodeReply().ConfigureAwait(false)) as EntityTextReply;

            // Use the cached text instead of what was received.
            Log.Info($"<{command.SessionId}> Changing reply.CacheText = '{entityTextReply.CachedText}' to '{function.CachedText}'");
            entityTextReply.CachedText = function.CachedText;
            return entityTextReply;
        }

        /// <summary>
        /// Passes the entity number and language unchanged to the factory method that matches the
        /// type.
        /// </summary>
        private ICommand GetEntityTextCommand(EntityTextTypes entityTextType, int id, Languages language)
        {
            switch (entityTextType)
            {
                case EntityTextTypes.Area:
                    return _commandFactory.MakeAreaTextCommand(id, language);
                case EntityTextTypes.Camera:
                    return _commandFactory.MakeCameraTextCommand(id, language);
                case EntityTextTypes.Door:
                    return _commandFactory.MakeDoorTextCommand(id, language);
                case EntityTextTypes.Output:
                    return _commandFactory.MakeOutputTextCommand(id, language);
                case EntityTextTypes.Point:
                    return _commandFactory.MakePointTextCommand(id, language);
                default:
                    throw new ArgumentException($"Entity type {entityTextType} is not known.");
            }
        }
    }
}
