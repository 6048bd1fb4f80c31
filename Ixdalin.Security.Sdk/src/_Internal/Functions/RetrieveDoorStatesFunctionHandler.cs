/*
 * Retrieves door states with two requests on one per-call reply queue. The first request asks for
 * the configured doors. If there are any, a second request asks for the states of exactly those
 * doors, and each returned state is copied into NewDoorStates. For a TransactionId of "T7", the
 * two requests carry "T7a" and "T7b". The returned reply is built from the first command. The
 * second command's result is only logged and never stored in the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    internal class RetrieveDoorStatesFunctionHandler : IFunctionHandler<RetrieveDoorStatesFunction, DoorStatesReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly ICancellationTokenFactory  _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;

        public RetrieveDoorStatesFunctionHandler (ICommandFactory commandFactory, IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory, IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.RetrieveDoorStatesFunctionHandler");

        public async Task<DoorStatesReply> HandleAsync (RetrieveDoorStatesFunction function)
        {
            var replyQueue = _replyQueueFactory.GetReplyQueue();

            var doorConfigCommand = _commandFactory.MakeConfiguredDoorsCommand();
            Log.Info($"[{function.TransactionId}]: <{doorConfigCommand.SessionId}> Handle RetrieveDoorStatesFunction with ReplyQueue [{replyQueue.QueueNumber}]");
            doorConfigCommand.ReplyQueue = replyQueue;
            // The "a" suffix marks the configuration request; the state request below uses "b".
            doorConfigCommand.TransactionId = function.TransactionId + "a";

            Log.Info("Sending to " + doorConfigCommand.CommandDescription + " Request queue");
            await _requestQueue.SendAsync(doorConfigCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            doorConfigCommand = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);

            // The reply is built from the configuration command and is not rebuilt later. A
            // failure of the door-state request therefore does not change its result.
            var results = new DoorStatesReply(doorConfigCommand);

            // Only Success leads to decoding; any other result returns the reply without
            // door states.
            if (doorConfigCommand.ActionResult == ActionResults.Success)
            {
                // If the decoded value is not a ConfiguredItemsReply, the cast gives null and
                // reading ConfiguredItems throws.
                var replyValue = await doorConfigCommand.DecodeReply().ConfigureAwait(false) as ConfiguredItemsReply;
                var configuredDoors = replyValue.ConfiguredItems;

                Log.Info($"[{function.TransactionId}]: <{doorConfigCommand.SessionId}> Found configured doors: {string.Join(",", configuredDoors)}");

                // With no configured doors the second request is never sent and NewDoorStates
                // stays the empty list the reply starts with.
                if (configuredDoors.Any())
                {
                    // The state request lists exactly the doors reported as configured.
                    var doorCommand = _commandFactory.MakeDoorStatesCommand(configuredDoors);
                    doorCommand.ReplyQueue = replyQueue;
                    doorCommand.TransactionId = function.TransactionId + "b";
                    
                    // Log lines for the second request use the first command's SessionId, so both
                    // requests appear under one session ID.
                    Log.Info($"<{doorConfigCommand.SessionId}> Sending {doorCommand.CommandDescription} to Request queue");
                    await _requestQueue.SendAsync(doorCommand, _cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);
                    Log.Info($"<{doorConfigCommand.SessionId}> Waiting for door status response");
                    doorCommand = await replyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken()).ConfigureAwait(false);


                    Log.Info($"<{doorConfigCommand.SessionId}> Building results");
                    if (doorCommand.ActionResult == ActionResults.Success)
                    {
                        
                        // A decoded value that is not a List<DoorState> casts to null and raises
                        // SdKException, rather than returning an empty result.
                        var doorReply = await doorCommand.DecodeReply().ConfigureAwait(false) as List<DoorState>;
                        if (doorReply == null)
                        {
                            throw new Exceptions.SdKException($"<{doorConfigCommand.SessionId}> No door states returned");
                        }

                        // A new list replaces the reply's NewDoorStates. Each door is copied into
                        // a new DoorState with only its number and mode.
                        results.NewDoorStates = new List<DoorState>();
                        foreach (var door in doorReply)
                        {
                            results.NewDoorStates.Add(new DoorState( door.DoorNumber, door.DoorMode));
                        }
                    }

                    // Logged on success and failure alike. After a failure, NewDoorStates still
                    // holds whatever the reply was created with.
                    Log.Info($"[{doorCommand.TransactionId}]: <{doorConfigCommand.SessionId}> Action result: {doorCommand.ActionResult}; doors: {string.Join(",", results.NewDoorStates)}");
                }
            }

            // Returned unchanged from its construction when the configuration request failed or
            // reported no doors.
            return results;
        }
    }
}
