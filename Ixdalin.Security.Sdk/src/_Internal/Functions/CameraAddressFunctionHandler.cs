/*
 * Resolves a camera's snapshot address by sending a camera live data command for the requested
 * camera to the shared request queue and then waiting on a reply queue attached to that command.
 * The decoded reply supplies the host choice, scheme, port and optional credentials. From these
 * the handler builds a snapshot URI, with an optional size query. The result always carries the
 * camera number, but it gets a URI only when the panel reports success and a host is available.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk.Enumerations;
using Ixdalin.Security.Sdk.Interfaces;
using ServiceStack.Logging;

namespace Ixdalin.Security.Sdk._Internal.Functions
{
    /// <summary>
    ///     A Handler for the CameraAddressFunction
    /// </summary>
    internal class CameraAddressFunctionHandler : IFunctionHandler<CameraAddressFunction, CameraAddressReply>
    {
        private readonly ICommandFactory _commandFactory;
        private readonly ICancellationTokenFactory _cancellationTokenFactory;
        private readonly IReplyQueueFactory _replyQueueFactory;
        private readonly IRequestQueue<Commands.ICommand> _requestQueue;
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Functions.CameraAddressFunctionHandler");

        /// <summary>
        ///     Creates an instance of the CameraAddressFunctionHandler
        /// </summary>
        /// <param name="commandFactory"></param>
        /// <param name="requestQueue"></param>
        /// <param name="cancellationTokenFactory"></param>
        /// <param name="replyQueueFactory"></param>
        public CameraAddressFunctionHandler(ICommandFactory commandFactory,
            IRequestQueue<Commands.ICommand> requestQueue,
            ICancellationTokenFactory cancellationTokenFactory,
            IReplyQueueFactory replyQueueFactory)
        {
            _commandFactory = commandFactory;
            _requestQueue = requestQueue;
            _cancellationTokenFactory = cancellationTokenFactory;
            _replyQueueFactory = replyQueueFactory;
        }

        /// <summary>
        ///     Handles the request to get camera address information
        /// </summary>
        /// <param name="function"></param>
        /// <returns>CameraAddressReply</returns>
        public async Task<CameraAddressReply> HandleAsync(CameraAddressFunction function)
        {
            // The command must carry its reply queue before it is sent, because the reply comes
            // back on that queue.
            var command = _commandFactory.MakeCameraLiveDataCommand(function.CameraNumber);
            command.ReplyQueue = _replyQueueFactory.GetReplyQueue();
            // The transaction id is built from the camera number, so camera 3 gives "camAddr3".
            command.TransactionId = $"camAddr{function.CameraNumber}";

            Log.Info($"<{command.SessionId}> Handle ConnectSequenceFunction: {function} with ReplyQueue [{command.ReplyQueue.QueueNumber}]");

            await _requestQueue.SendAsync(command, _cancellationTokenFactory.GetCancellationToken())
                .ConfigureAwait(false);

            // The received command replaces the local one, so ActionResult and DecodeReply below
            // read the panel's answer.
            command = await command.ReplyQueue.ReceiveAsync(_cancellationTokenFactory.GetCancellationToken())
                .ConfigureAwait(false);

            var result = new CameraAddressReply(command);
            //Decodes the returned message
            var cameraLiveDataReply = await command.DecodeReply()
                .ConfigureAwait(false) as CameraLiveDataReply;

            result.CameraNumber = function.CameraNumber;

            // The reply says whether to reuse the panel's own host address supplied with the
            // function, or to use a camera-specific host.
            var host = cameraLiveDataReply.UsePanelIpAddress ? function.PanelHostAddress : cameraLiveDataReply.CameraHostAddress;

            // On failure or a blank host, CameraUri is left unset on the returned reply.
            if (command.ActionResult == ActionResults.Success && !string.IsNullOrWhiteSpace(host))
            {
                StringBuilder sb = new StringBuilder(cameraLiveDataReply.UseHttps ? "https://" : "http://");
                if (!string.IsNullOrWhiteSpace(cameraLiveDataReply.UserName))
                {
                    // Escaping keeps characters such as ':' or '@' in the credentials from
                    // breaking the user-info part of the URI.
                    sb.Append(Uri.EscapeDataString(cameraLiveDataReply.UserName) + ":" + Uri.EscapeDataString(cameraLiveDataReply.Password) + "@");
                }
                sb.AppendFormat("{0}:{1}/snap.jpg", host, cameraLiveDataReply.Port);

                // Any ImageSizes value other than these three adds no query string.
                switch (function.ImageSize)
                {
                    case ImageSizes.Small:
                        sb.Append("?JpegSize=S");
                        break;
                    case ImageSizes.Medium:
                        sb.Append("?JpegSize=M");
                        break;
                    case ImageSizes.Large:
                        sb.Append("?JpegSize=L");
                        break;
                }

                result.CameraUri = new Uri(sb.ToString());
                // SchemeAndServer with PathAndQuery excludes user info, so credentials are not
                // written to the log.
                Log.Debug($"Built uri: {result.CameraUri.GetComponents(UriComponents.SchemeAndServer | UriComponents.PathAndQuery, UriFormat.UriEscaped)}");
            }

            return result;
        }
    }
}
