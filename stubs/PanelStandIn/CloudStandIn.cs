// Stand-in for the cloud service (a server), used by tests and the example: on 127.0.0.1, the two
// REST calls that look up a panel and hand out a relay, and the websocket relay whose binary
// frames reach the panel stand-in's in-memory panel and back, and which carries the events the
// panel pushes to a relay that subscribed.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.StandIns
{
    public sealed class CloudStandIn : IDisposable
    {
        private const string PanelsPath = "/rest/intrusion/v1/panels/";
        private const string RelayPath = "/relay/";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _panelId;
        private readonly string _token;
        private readonly PanelProtocol _panel;
        /// <summary>
        /// Relay ids handed out by the connections call; the socket once the client opens it.
        /// </summary>
        private readonly ConcurrentDictionary<string, WebSocket> _relays = new ConcurrentDictionary<string, WebSocket>();

        /// <param name="port">0 picks a free port.</param>
        public CloudStandIn(string panelId, string token, PanelProtocol panel, int port = 0)
        {
            _panelId = panelId;
            _token = token;
            _panel = panel;
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            _ = AcceptAsync();
        }

        public int Port { get; }

        /// <summary>
        /// The base address a caller sets as CloudInfo.OverrideUri.
        /// </summary>
        public string Address => $"http://127.0.0.1:{Port}";

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task AcceptAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = ServeAsync(context);
            }
        }

        private async Task ServeAsync(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith(RelayPath) && request.IsWebSocketRequest)
                {
                    await RelayAsync(context, path.Substring(RelayPath.Length));
                    return;
                }

                if (!path.StartsWith(PanelsPath))
                {
                    Respond(context, HttpStatusCode.NotFound);
                    return;
                }

                if (request.Headers["Authorization"] != "Basic " + _token)
                {
                    Respond(context, HttpStatusCode.Unauthorized);
                    return;
                }

                var parts = path.Substring(PanelsPath.Length).Split('/');
                if (parts[0] != _panelId)
                {
                    Respond(context, HttpStatusCode.NotFound);
                    return;
                }

                if (parts.Length == 1 && request.HttpMethod == "GET")
                {
                    Respond(context, HttpStatusCode.OK, new
                    {
                        PanelId = _panelId,
                        FriendlyName = _panel.State.Name,
                        HasValidLicense = true,
                        Connected = true,
                        PanelIp = "127.0.0.1"
                    });
                }
                else if (parts.Length == 2 && parts[1] == "connections" && request.HttpMethod == "POST")
                {
                    var relayId = Guid.NewGuid().ToString("N");
                    _relays[relayId] = null;
                    Respond(context, HttpStatusCode.OK, new { RelayAddress = $"ws://127.0.0.1:{Port}{RelayPath}{relayId}" });
                }
                else
                {
                    Respond(context, HttpStatusCode.NotFound);
                }
            }
            catch (Exception e) when (e is HttpListenerException || e is WebSocketException || e is IOException)
            {
                // The client went away.
            }
        }

        private static void Respond(HttpListenerContext context, HttpStatusCode status, object body = null)
        {
            context.Response.StatusCode = (int)status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }

            context.Response.Close();
        }

        /// <summary>
        /// Each binary message holds whole frames; each frame's reply, and each pushed event, goes
        /// back as one binary message.
        /// </summary>
        private async Task RelayAsync(HttpListenerContext context, string relayId)
        {
            if (!_relays.TryGetValue(relayId, out var existing) || existing != null || context.Request.QueryString["type"] != "mode2")
            {
                Respond(context, HttpStatusCode.NotFound);
                return;
            }

            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            _relays[relayId] = socket;
            var link = new PanelLink(frame => socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None), socket.Abort);
            lock (_panel.State) _panel.State.Links.Add(link);
            using (socket)
            {
                var buffer = new byte[4096];
                while (socket.State == WebSocketState.Open)
                {
                    using var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == WebSocketState.CloseReceived)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        }
                        break;
                    }

                    message.Position = 0;
                    byte[] frame;
                    while ((frame = await PanelProtocol.ReadFrameAsync(message, CancellationToken.None)) != null)
                    {
                        await link.WriteAsync(_panel.Answer(frame, link));
                    }
                }
            }

            lock (_panel.State) _panel.State.Links.Remove(link);
            _relays.TryRemove(relayId, out _);
        }

        /// <summary>
        /// Closes every open relay, as the service does when a panel drops off.
        /// </summary>
        public async Task CloseRelaysAsync()
        {
            foreach (var socket in _relays.Values.Where(s => s != null && s.State == WebSocketState.Open))
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "relay closed", CancellationToken.None);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
