/*
 * Looks up the state of each configured area using up to three requests that all answer on one
 * reply queue. The first command asks for the configured area numbers. If it succeeds and the list
 * is not empty, an area-states command and a not-ready-to-arm command are sent one after the
 * other, and their replies are read back from the same queue. The two decoded results are merged
 * into one AreaState per area, with readiness taken from a bit array. Unless decoding throws, the
 * reply object is returned, and it holds area states only when both follow-up commands succeed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.AutoMapping;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <summary>
    /// Handles RetrieveAreaStatesFunction by sending commands through the shared request queue and
    /// waiting for each reply on a queue obtained per call.
    /// </summary>
    internal class RetrieveAreaStatesFunctionHandler : IFunctionHandler<RetrieveAreaStatesFunction, AreaStatesReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        /// <summary>
        /// Dependencies are stored as given, and every collaborator is resolved through these four
        /// fields.
        /// </summary>
        public RetrieveAreaStatesFunctionHandler(ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        /// <summary>
        /// The steps are ordered: each command must be sent before its reply can be received,
        /// because ReceiveAsync blocks on the reply queue.
        /// </summary>
        public async Task<AreaStatesReply> HandleAsync(RetrieveAreaStatesFunction function)
        {
            // One reply queue per call lets the handler pair replies with this request instead of
            // with other callers' traffic.
            var replyQueue = _replyQueueFactory.GetReplyQueue();
            var commandGetConfiguredAreas = _commandFactory.MakeConfiguredAreasCommand();
            Log.Info($"[{function.TransactionId}]: <{commandGetConfiguredAreas.SessionId}> Handle RetrieveAreaStatesFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            commandGetConfiguredAreas.ReplyQueue = replyQueue;
            // Suffixing the caller's transaction id tells the three commands apart in logs; for
            // example "T42" becomes "T42a", "T42b" and "T42c".
            commandGetConfiguredAreas.TransactionId = function.TransactionId + "a";

            Log.Info($"[{commandGetConfiguredAreas.CommandDescription}]: <{commandGetConfiguredAreas.SessionId}> Sending to Request queue");
            await _requestQueue.SendAsync(commandGetConfiguredAreas, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // The received command replaces the sent one, so SessionId, ActionResult and
            // DecodeReply below come from the reply.
            commandGetConfiguredAreas = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
            // The reply is built before the success check, so a failed configuration request still
            // returns a reply instead of throwing.
            var reply = new AreaStatesReply(commandGetConfiguredAreas);
            Log.Info($"<{commandGetConfiguredAreas.SessionId}> ConfiguredAreaCommand result: {reply}");
            if (commandGetConfiguredAreas.ActionResult == ActionResults.Success)
            {
                var configuredItemsReply = await commandGetConfiguredAreas.DecodeReply.Invoke().ConfigureAwait(false) as ConfiguredItemsReply;
                List<int> items = configuredItemsReply.ConfiguredItems;
                Log.Info($"[{function.TransactionId}]: <{commandGetConfiguredAreas.SessionId}> Found configured areas: {string.Join(",", items)}");
                // With no configured areas, no state or ready-to-arm requests are sent and the
                // reply keeps its empty area list.
                if (items.Any())
                {
                    var commandGetAreaStates = _commandFactory.MakeAreaStatesCommand(items);
                    // The not-ready query takes the configured areas as a bit array, while the
                    // area-states query takes them as a list of numbers.
                    var commandGetReadyToArmStates = _commandFactory.MakeNotReadyToArmListCommand(configuredItemsReply.ConfiguredItemsBitArray);
                    // Both follow-up commands answer on the same queue as the first one, so no
                    // other queue needs to be read.
                    commandGetAreaStates.ReplyQueue = commandGetReadyToArmStates.ReplyQueue = replyQueue;
                    commandGetAreaStates.TransactionId = function.TransactionId + "b";
                    commandGetReadyToArmStates.TransactionId = function.TransactionId + "c";

                    Log.Info($"<{commandGetConfiguredAreas.SessionId}> Sending {commandGetAreaStates.CommandDescription} to Request queue");
                    await _requestQueue.SendAsync(commandGetAreaStates, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

                    Log.Info($"<{commandGetConfiguredAreas.SessionId}> Sending {commandGetReadyToArmStates.CommandDescription} to Request queue");
                    await _requestQueue.SendAsync(commandGetReadyToArmStates, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

                    Log.Info($"<{commandGetConfiguredAreas.SessionId}> Waiting for area status response");
                    // The first reply is taken as the area-states result and the second as the
                    // ready-to-arm result, so this relies on the replies arriving in the order the
                    // commands were sent.
                    commandGetAreaStates = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                    Log.Info($"<{commandGetConfiguredAreas.SessionId}> AreaStatesCommand Result: ${commandGetAreaStates.ActionResult}");

                    Log.Info($"<{commandGetConfiguredAreas.SessionId}> Waiting for ready to arm response");
                    commandGetReadyToArmStates = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                    Log.Info($"<{commandGetConfiguredAreas.SessionId}> ReadyToArmListCommand Result: ${commandGetReadyToArmStates.ActionResult}");

                    Log.Info($"<{commandGetConfiguredAreas.SessionId}> Building results");

                    // If either follow-up fails, no area states are added and the reply goes back
                    // as built from the configuration command.
                    if (commandGetAreaStates.ActionResult == ActionResults.Success &&
                        commandGetReadyToArmStates.ActionResult == ActionResults.Success)
                    {
                        List<PanelAreaState> AreaStateList =
                            (await commandGetAreaStates.DecodeReply.Invoke().ConfigureAwait(false)) as
                            List<PanelAreaState>;
                        // The `as` cast yields null when the decoded payload has another type, and
                        // that case is turned into an SdKException.
                        if (AreaStateList == null)
                        {
                            throw new SdKException("No area states returned");
                        }
                        Log.Info($"<{commandGetConfiguredAreas.SessionId}> AreaStateList: {string.Join(";", AreaStateList)}");

                        var notReadyToArmAreas = (await commandGetReadyToArmStates.DecodeReply.Invoke().ConfigureAwait(false)) as BitArray;
                        if (notReadyToArmAreas == null)
                        {
                            throw new SdKException("No ready to arm returned");
                        }
                        Log.Info($"<{commandGetConfiguredAreas.SessionId}> ReadyToArnList: {string.Join(",", notReadyToArmAreas.PositiveIndexes(1))}");

                        reply.NewAreaStates = new List<AreaState>();

                        foreach(PanelAreaState state in AreaStateList)
                        {
                            // Area numbers start at 1 but bit indexes start at 0: area 3 reads bit
                            // 2, and a set bit means not ready, so Ready becomes false. Each raw
                            // alarm type is wrapped in an Alarm object.
                            reply.NewAreaStates.Add(new AreaState(state.AreaNumber, !notReadyToArmAreas[state.AreaNumber - 1], state.AreaArmingState, state.AlarmMask, new List<Alarm>(state.Alarms.Select(x => new Alarm() { AlarmType = x }))));
                        }
                        AreaStateList = null;
                    }
                    Log.Info($"[{commandGetAreaStates.TransactionId}]: <{commandGetConfiguredAreas.SessionId}> Action result: {commandGetAreaStates.ActionResult}; areas: {string.Join(",", reply.NewAreaStates)}");
                }
            }
            return reply;
        }

        /// <summary>
        /// There is one logger per type, named by the full type name and shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(RetrieveAreaStatesFunctionHandler).FullName);
    }
}
