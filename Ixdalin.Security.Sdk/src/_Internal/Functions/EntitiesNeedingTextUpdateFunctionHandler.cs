/*
 * Decides which configured entity numbers must have their text fetched again. It sends one
 * checksum request for an entity type and language through the shared request queue, then reads
 * the answer from this handler's own reply queue. The decoded checksum reply, the configured
 * numbers and the cached texts go to the text-changed service, which picks the entities to
 * refresh. The reply queue and cancellation token are taken once in the constructor and reused on
 * each call. Cancellation propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    /// <summary>
    /// Works out which configured entities need their text fetched again. If checksums are
    /// unsupported, no items are configured or the checksum request throws, every configured item
    /// is returned; a checksum reply that is not Success gives an empty list.
    /// </summary>
    internal class EntitiesNeedingTextUpdateFunctionHandler :
        IFunctionHandler<EntitiesNeedingTextUpdateFunction, List<int>>
    {
        private static readonly ILog Log =
            LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.EntitiesNeedingTextUpdateFunctionHandler");

        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly IReplyQueue<ICommand> _replyQueue;
        private readonly ICommandFactory _commandFactory;
        private readonly ITextChangedService _textChangedService;
        private readonly CancellationToken _cancellationToken;

        public EntitiesNeedingTextUpdateFunctionHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue, ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory, ITextChangedService textChangedService)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationToken = cancellationTokenFactory.GetCancellationToken();
            // Because the queue is fetched once, every call on this instance waits on the same
            // reply queue and takes its next message as the answer.
            _replyQueue = replyQueueFactory.GetReplyQueue();
            _textChangedService = textChangedService;
        }

        public async Task<List<int>> HandleAsync(EntitiesNeedingTextUpdateFunction function)
        {
            List<int> entitiesNeedingTextUpdate = new List<int>();
            // -1 stays in place when no command was built, for example when the type is
            // unsupported or GetCrcCommand throws, so the log lines then show <-1>.
            var sessionId = -1;
            if (function.CrcsSupported && function.ConfiguredItems.Any())
            {
                ICommand command = null;
                try
                {
                    command = GetCrcCommand(function.EntityTextType, function.Language);
                    sessionId = command.SessionId;

                    Log.Info($"<{command.SessionId}> Handle EntitiesNeedingTextUpdateFunction: {function} with ReplyQueue [{_replyQueue.QueueNumber}]");
                    Log.Info($"<{command.SessionId}> Sending {function.EntityTextType} Crc request");
                    // A command without bytes is never sent. The caller instead gets a one-element
                    // list holding -1 rather than entity numbers, and the final log line is
                    // skipped.
                    if (command.CommandBytes != null)
                    {
                        command.ReplyQueue = _replyQueue;
                        await _requestQueue.SendAsync(command, _cancellationToken).ConfigureAwait(false);
                        Log.Info($"<{command.SessionId}> Waiting for {function.EntityTextType} Crc reply");
                        var reply = await _replyQueue.ReceiveAsync(_cancellationToken).ConfigureAwait(false);

                        Log.Info($"<{command.SessionId}> received {function.EntityTextType} Crc reply. Result: {reply.ActionResult}");
                        if (reply.ActionResult == ActionResults.Success)
                        {
                            // The as cast gives null when the decoded reply is not a
                            // TextCrcsReply, and that value is passed to the service as it is.
                            var crcsReply = await command.DecodeReply().ConfigureAwait(false) as TextCrcsReply;
                            entitiesNeedingTextUpdate = _textChangedService.FindEntitiesNeedingTextUpdate(function.ConfiguredItems, function.CachedEntityTextList, crcsReply);
                        }

                    }
                    else
                    {
                        return new List<int>{ -1 };
                    }

                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so that the general catch below cannot turn it into
                    // a refresh of every item.
                    throw;
                }
                catch (Exception e)
                {
                    Log.Error($"<{sessionId}> Handle EntitiesNeedingTextUpdateFunction: {function}", e);
                    // The configured list itself is returned, not a copy, so a caller that changes
                    // the result also changes function.ConfiguredItems.
                    entitiesNeedingTextUpdate = function.ConfiguredItems;
                }
            }
            else
            {
                entitiesNeedingTextUpdate = function.ConfiguredItems;
            }

            Log.Info($"<{sessionId}> Found {entitiesNeedingTextUpdate.Count} {function.EntityTextType} that need text updated");
            return entitiesNeedingTextUpdate;
        }

        /// <summary>
        /// Each listed type maps to the factory method that builds its checksum command. User gets
        /// a locally built Command instead. Any other type throws ArgumentException, which
        /// HandleAsync catches and answers with every configured item.
        /// </summary>
        private ICommand GetCrcCommand(EntityTextTypes entityTextType, Languages language)
        {
            switch (entityTextType)
            {
                case EntityTextTypes.Area:
                    return _commandFactory.MakeAreaCrcsCommand(language);
                case EntityTextTypes.Camera:
                    return _commandFactory.MakeCameraCrcsCommand(language);
                case EntityTextTypes.Door:
                    return _commandFactory.MakeDoorCrcsCommand(language);
                case EntityTextTypes.Output:
                    return _commandFactory.MakeOutputCrcsCommand(language);
                case EntityTextTypes.User:
                    return new Command("Dummy Crc Command for Panel User", CommandTypes.Standard, -1);
                case EntityTextTypes.Point:
                    return _commandFactory.MakePointCrcsCommand(language);
                default:
                    throw new ArgumentException($"Entity type {entityTextType} is not known.");
            }
        }
    }
}
