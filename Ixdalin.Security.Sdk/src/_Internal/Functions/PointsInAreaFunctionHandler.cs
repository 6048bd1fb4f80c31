/*
 * Sends one points-in-area command per configured area and merges the decoded point/area pairs
 * into a single reply. The reply queue and cancellation token are fetched once in the constructor
 * and reused by every call to HandleAsync. When either the point list or the area list is empty,
 * it returns a successful empty reply without sending anything.
 */
using System.Linq;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using ServiceStack.Logging;
using ActionResults = Ixdalin.Security.Sdk.Interfaces.ActionResults;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    using System.Threading;
    using System.Threading.Tasks;

    internal class PointsInAreaFunctionHandler : IFunctionHandler<PointsInAreaFunction, PointsInAreasReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly CancellationToken _cancellationToken;
        private readonly IReplyQueue<ICommand> _replyQueue;
        private static readonly ILog Log = LogManager.GetLogger(typeof(PointsInAreaFunctionHandler).FullName);


        public PointsInAreaFunctionHandler(ICommandFactory commandFactory,
            IRequestQueue<ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationToken = cancellationTokenFactory.GetCancellationToken();
            _replyQueue = replyQueueFactory.GetReplyQueue();
        }

        public async Task<PointsInAreasReply> HandleAsync(PointsInAreaFunction function)
        {
            // The reply wraps a command built for the first area, or the default area number if
            // there is none; that command's SessionId and ActionResult stand for the whole reply.
            var reply = new PointsInAreasReply(_commandFactory.MakePointsInAreaCommand(function.ConfiguredAreaNumbers.FirstOrDefault(), function.ConfiguredPointNumbers));

            if (!function.ConfiguredPointNumbers.Any() || !function.ConfiguredAreaNumbers.Any())
            {
                Log.Info("No configured Points. Returning empty list");
                reply.Command.ActionResult = ActionResults.Success;
                return reply;
            }

            Log.Info($"<{reply.Command.SessionId}> Handle PanelCharacteristicsBytesFunction with ReplyQueue [{_replyQueue.QueueNumber}]");

                   
            // Areas are handled one at a time: each command is sent, and the next item received on
            // the shared reply queue is taken as its answer before the next area's command is
            // built.
            foreach( var areaNumber in function.ConfiguredAreaNumbers)
            {
                var command = _commandFactory.MakePointsInAreaCommand(areaNumber,function.ConfiguredPointNumbers);
                command.ReplyQueue = _replyQueue;
                Log.Info($"<{command.SessionId}> Submitting MakePointsInAreaCommand for Area {areaNumber}");
                await _requestQueue.SendAsync(command, _cancellationToken).ConfigureAwait(false);        
                command = await _replyQueue.ReceiveAsync(_cancellationToken).ConfigureAwait(false);
                // Each area's result overwrites the previous one, so after the loop the reply
                // carries the last area's result.
                reply.Command.ActionResult = command.ActionResult;
                if (command.ActionResult != ActionResults.Success)
                {
                    // A None result skips this area without adding points; any other non-success
                    // result returns only the points gathered from earlier areas.
                    if (command.ActionResult == ActionResults.None)
                        continue;
                    return reply;
                }
                // If the decoded value is not a PointsInAreasReply, the cast gives null and an
                // empty sequence is added instead.
                var pointsInAreaReply = await command.DecodeReply().ConfigureAwait(false) as PointsInAreasReply;
                reply.PointAreaList.AddRange(pointsInAreaReply?.PointAreaList ?? Enumerable.Empty<Dtos.AreaForPoint>());
            }
            return reply;
                    
           
        }
    }
}
