/*
 * Runs a connection to a panel through a transport provider as two background loops that share an
 * in-process queue of commands awaiting replies. ConnectAsync connects the provider with a token
 * from the given factory, then StartListener starts a read loop and a request loop; both loops and
 * Limiter read the token ConnectAsync stored. The request loop takes commands from the request
 * queue, waits in Limiter while too many replies are outstanding, queues each command in process
 * and writes its bytes. The read loop splits each read into messages, passes panel events to the
 * event processor and pairs every other message with the oldest queued command, sending it to that
 * command's reply queue. The outstanding count rises after each successful write and falls after
 * each paired reply, and each change is published on the message bus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using ServiceStack.Logging;
using Ixdalin.Security.Sdk._Internal.AutoMapping;
using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Services;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Messages;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;
using Ixdalin.Security.SDK.Messages;

namespace Ixdalin.Security.Sdk._Internal.Transport
{
    internal class Transport : ITransport
    {
        private static readonly ILog Log = LogManager.GetLogger("Ixdalin.Security.Sdk._Internal.Transport.Transport");
        /// <summary>
        /// Entries take the form "&lt;session&gt; ^ description ^ milliseconds" and record how long
        /// the read loop waited for the bytes that carried the reply or event.
        /// </summary>
        private static readonly ILog ElapsedWaitingLog = LogManager.GetLogger("ElapsedWaitingTime");

        private readonly ITransportProvider _transportProvider;
        private readonly IRequestQueue<ICommand> _requestQueue;
        private readonly Sdk.Interfaces.ISessionLog _sessionLog;
        private readonly IMessageBus _messageBus;
        private readonly IPanelInitiatedEventParser _panelInitiatedEventParser;
        private readonly IEventGroupProcessor _eventGroupProcessor;

        /// <summary>
        /// This is a first-in, first-out list of commands already handed to the provider and
        /// waiting for a reply. It is not readonly because Disconnect replaces it.
        /// </summary>
        private BufferBlock<ICommand> _inprocessQueue;
        private ICancellationTokenFactory _cancellationTokenFactory;
        /// <summary>
        /// This token is set in ConnectAsync and read by both loops and Limiter, so StartListener
        /// must not run before ConnectAsync has stored it.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// This value starts from TransportThresholds and is later replaced by threshold-changed
        /// events for this session.
        /// </summary>
        private int _outstandingPanelRequestsThreshold;
        private int _outstandingPanelRequests;
        private readonly int _sessionId;

        /// <summary>
        /// The lock is static, so one lock is shared by every Transport in the process. It guards
        /// the read-modify-write of the count, which both loops change.
        /// </summary>
        private static readonly object Locker = new object();

        public Transport(
            ITransportProvider transportProvider,
            IRequestQueue<ICommand> requestQueue,
            Sdk.Interfaces.ISessionLog sessionLog,
            IMessageBus messageBus,
            IPanelInitiatedEventParser panelInitiatedEventParser,
            IEventGroupProcessor eventGroupProcessor,
            TransportThresholds transportThresholds,
            ISessionInfoProvider sessionInfoProvider
            )
        {
            _sessionId = sessionInfoProvider.SessionInfo.Id;
            _transportProvider = transportProvider;
            _transportProvider.ConnectionLost += () =>
            {
                _messageBus.Publish(new ConnectionLostWhisper(_sessionId, "Aggregate Panel Listener Exception", ActionResults.None, null));
            };
            _requestQueue = requestQueue;
            _sessionLog = sessionLog;
            _messageBus = messageBus;
            _panelInitiatedEventParser = panelInitiatedEventParser;
            _eventGroupProcessor = eventGroupProcessor;
            _inprocessQueue = new BufferBlock<ICommand>();
            _outstandingPanelRequestsThreshold = transportThresholds.OutstandingPanelRequestsThreshold;
            // Only events carrying this session's id change the threshold. Limiter takes the
            // threshold as a parameter, so a new value applies from the next command onward, not
            // to a wait already in progress.
            _messageBus.GetEvent<OutstandingRequestsThresholdChangedEvent>().Where(x => x.SessionId == _sessionId).Subscribe(y =>
            {
                _outstandingPanelRequestsThreshold = y.Threshold;
            });
        }

        public int OutstandingPanelRequests
        {
            get { return _outstandingPanelRequests; }
            // Every assignment publishes the new count together with the current threshold, even
            // an unchanged value such as a reset of 0 to 0.
            private set
            {
                _outstandingPanelRequests = value;
                _messageBus.Publish(new OutstandingReguestsChangedEvent(_sessionId, _outstandingPanelRequestsThreshold, value));
            }
        }

        /// <summary>
        /// Connection failures do not escape this method. Cancellation maps to OperationCancelled,
        /// ConnectionTimeoutException maps to Timeout, and any other error, including one raised
        /// while starting the loops, maps to Exception.
        /// </summary>
        public async Task<ActionResults> ConnectAsync(ICancellationTokenFactory cancellationTokenFactory)
        {
            _cancellationTokenFactory = cancellationTokenFactory;
            _cancellationToken = cancellationTokenFactory.GetCancellationToken();

            try
            {
                await _transportProvider.ConnectAsync(_cancellationToken).ConfigureAwait(false);
                Log.Info($"<{_sessionId}> - Transport provider connected");
                await StartListener().ConfigureAwait(false);
                return ActionResults.Success;
            }
            catch (OperationCanceledException ex)
            {
                Log.Info($"<{_sessionId}> - Connection task was canceled", ex);
                return ActionResults.OperationCancelled;
            }
            catch (ConnectionTimeoutException ex)
            {
                Log.Info($"<{_sessionId}> - Connection task timed out", ex);
                return ActionResults.Timeout;
            }
            catch (Exception ex) 
            {
                Log.Error($"<{_sessionId}> - Error in connection class", ex);
                return ActionResults.Exception;
            }
        }

        public void Disconnect()
        {
            Log.Info($"<{_sessionId}> - Disconnect");
            // Swapping in a fresh queue drops commands still awaiting replies, so replies from a
            // later connection are not paired with stale commands; their count goes with them.
            _inprocessQueue = new BufferBlock<ICommand>();
            OutstandingPanelRequests = 0;
            _transportProvider.Dispose();
        }

        internal async Task StartListener()
        {
            Log.Info("<" + _sessionId + "> - Starting Panel Listener");
            // The outer await only waits for the loop to start, not for it to finish, so
            // ConnectAsync can return Success while both loops keep running.
            await Task.Factory.StartNew(async () =>
            {
                Stopwatch sw;
                DateTime receivedResponseAt;
                while (true)
                {
                    Log.Info($"<{_sessionId}> - Waiting for response from panel...");

                    try
                    {
                        sw = Stopwatch.StartNew();
                        // The stopwatch covers only the wait for the read, so the logged
                        // milliseconds show how long the panel was silent, not how long the
                        // message took to process.
                        var receivedBytes = await _transportProvider.ReadAsync(_cancellationToken).ConfigureAwait(false);
                        receivedResponseAt = DateTime.Now;
                        sw.Stop();

                        Log.Info($"<{_sessionId}> - Received panel response: {receivedBytes.ToFormattedString()} after waiting {sw.ElapsedMilliseconds}ms");

                        // A first byte of 0x2 marks an unprompted panel event; such a frame never
                        // consumes a command from the in-process queue, so it does not change the
                        // outstanding count. One read may also carry an event with replies.
                        var messages = ReplyParser.Parse(receivedBytes);
                        // Only a read that parses to exactly one message goes down this path, and
                        // its whole byte array goes to the event parser. In a mixed read, each
                        // event message is parsed on its own in the loop below.
                        if (receivedBytes[0] == (byte)CommandTypes.Event && messages.Count == 1) // PanelInitiatedEvent
                        {
                            ElapsedWaitingLog.Info($"<{_sessionId}> ^ PIE ^ {sw.ElapsedMilliseconds}");
                            Log.Info("PIE received: " + receivedBytes.ToFormattedString());
                            _sessionLog.LogReply(receivedBytes.ToFormattedString(), "PIE: ");
                            var panelInitiatedEvents = _panelInitiatedEventParser.ParsePanelInitiatedMessage(receivedBytes);
                            _eventGroupProcessor.ProcessPanelInitiatedEventGroupsAsync(panelInitiatedEvents);
                        }
                        else
                        {
                            if (messages.Count > 1 && Log.IsDebugEnabled)
                            {
                                Log.Debug($"[<{_sessionId}> - Multiple responses:{Environment.NewLine} {string.Join(Environment.NewLine, messages.Select(x => x.ToFormattedString()))}");
                            }

                            foreach (var message in messages)
                            {
                                if (message[0] == (byte)CommandTypes.Event) // PanelInitiatedEvent read with replies
                                {
                                    _eventGroupProcessor.ProcessPanelInitiatedEventGroupsAsync(_panelInitiatedEventParser.ParsePanelInitiatedMessage(message));
                                    continue;
                                }

                                // Replies are paired by position. For example, if commands A and B
                                // were written and one read yields two replies, the first reply
                                // goes to A and the second to B. With no command queued, this
                                // waits until the request loop queues one or the token is
                                // cancelled.
                                var command = await _inprocessQueue.ReceiveAsync(_cancellationToken).ConfigureAwait(false);
                                Log.Info($"[{command.TransactionId}]: <{_sessionId}> - Pulled command {command.CommandDescription} from InProcessQueue; ReplyQueue [{command.ReplyQueue.QueueNumber}]");
                                var trackable = command as ITrackableCommand;
                                if (trackable != null)
                                {
                                    _messageBus.Publish(new TimingEventReceivedReplyFromPanelAt()
                                    {
                                        RequestId = trackable.TrackingId,
                                        ReceivedReplyFromPanelAt = receivedResponseAt
                                    });
                                }

                                // The request loop increments the count at the same time, so the
                                // decrement is done under the shared lock to avoid losing an
                                // update.
                                lock (Locker)
                                {
                                    OutstandingPanelRequests = OutstandingPanelRequests - 1;
                                }
                                Log.Info($"[{command.TransactionId}]: <{_sessionId}> - Data receive from panel: {message.ToFormattedString()}");
                                Log.Debug($"[{command.TransactionId}]: <{_sessionId}> - Command '{command.ReplyDescription}' retrieved from in process queue");
                                // The reply bytes are stored on the command before it is sent to
                                // its reply queue, so whoever receives it from that queue already
                                // sees the reply.
                                command.ReplyBytes = message;
                                _sessionLog.LogReply(message.ToFormattedString(), command.ReplyDescription);
                                Log.Info($"[{command.TransactionId}]: <{_sessionId}> - Writing to ReplyQueue [{command.ReplyQueue.QueueNumber}]");
                                ElapsedWaitingLog.Info($"<{_sessionId}> ^ {command.CommandDescription} ^ {sw.ElapsedMilliseconds}");
                                await command.ReplyQueue.SendAsync(command, _cancellationToken).ConfigureAwait(false);
                            }
                        }

                        sw = null;
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Info($"<{_sessionId}> - Cancel detected in panel listener");
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        Log.Info($"<{_sessionId}> - Object Disposed");
                        return;
                    }
                    catch (AggregateException ex)
                    {
                        var exceptionsToPersist = new List<Exception>();
                        foreach (var e in ex.InnerExceptions)
                        {
                            if (e is ObjectDisposedException)
                            {
                                Log.Info($"<{_sessionId}> - Skipping ObjectDisposedException");
                            }
                            else
                            {
                                exceptionsToPersist.Add(e);
                            }
                        }

                        if (exceptionsToPersist.Any())
                        {
                            var aggregateException = new AggregateException(exceptionsToPersist);
                            Log.Error($"<{_sessionId}>", aggregateException);
                            _messageBus.Publish(new ConnectionLostWhisper(_sessionId, "Aggregate Panel Listener Exception", ActionResults.None, exception: ex));
                            throw aggregateException;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A ConnectionTimeoutException is reported as Timeout and any other error
                        // as None. Either way the rethrow ends the read loop.
                        var results = ActionResults.None;
                        if (ex is ConnectionTimeoutException)
                            results = ActionResults.Timeout;
                        Log.Error($"<{_sessionId}> - Panel Listener error", ex);
                        _messageBus.Publish(new ConnectionLostWhisper(_sessionId, "Panel Listener Exception", results, ex));
                        throw;
                    }
                }
            }, _cancellationToken).ConfigureAwait(false);

            Log.Info("<" + _sessionId + "> - Starting Read RequestQueue Listener");
            await Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    // This check sits outside the try, so it is what ends the request loop. The
                    // cancellation catch below only logs, so a cancelled wait goes round once more
                    // and stops here.
                    _cancellationToken.ThrowIfCancellationRequested();
                    Log.Info($"<{_sessionId}> - Waiting for data in RequestQueue");

                    try
                    {
                        // Both tasks run together, so a command may already be taken off the
                        // request queue while Limiter is still waiting. For example, with a
                        // threshold of 3 and 3 outstanding, the command is held until a reply
                        // drops the count to 2.
                        var receiveTask = _requestQueue.ReceiveAsync(_cancellationToken);
                        var limiterTask = Limiter(_outstandingPanelRequestsThreshold);
                        await Task.WhenAll(receiveTask, limiterTask).ConfigureAwait(false);
                        var command = receiveTask.Result;
                        if(Log.IsDebugEnabled)
                        {
                            Log.Debug($"[{command.TransactionId}]: <{_sessionId}> - Command {command.CommandDescription} taken off Request Queue; message: {command.CommandBytes.ToFormattedString()}; ReplyQueue [{command.ReplyQueue?.QueueNumber}]");
                        }

                        // A command without a reply queue is rejected before it enters the
                        // in-process queue, because its reply would have nowhere to go. The
                        // exception is caught below and logged, and the loop moves on to the next
                        // command.
                        if (command.ReplyQueue == null)
                        {
                            Log.Error($"[{command.TransactionId}]: <{_sessionId}> - Panel Listener Exception: Cannot process command without a reply queue; {command}");
                            _messageBus.Publish(new SdkErrorEvent(_sessionId, "Panel Listener Exception: Cannot process command without a reply queue", null));
                            throw new InvalidOperationException("Cannot process command without a reply queue");
                        }

                        // The command is queued before the write, so a reply that arrives
                        // immediately after the write already finds its command waiting.
                        await _inprocessQueue.SendAsync(command, _cancellationToken).ConfigureAwait(false);
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug($"[{command.TransactionId}] <{_sessionId}> - Command queued to InProcessQueue: {command.CommandDescription}; ReplyQueue [{command.ReplyQueue.QueueNumber}]");
                        }

                        var trackable = command as ITrackableCommand;
                        if (trackable != null)
                        {
                            _messageBus.Publish(new TimingEventSentToPanelAt()
                            {
                                RequestId = trackable.TrackingId,
                                SentToPanelAt = DateTime.Now
                            });
                        }

                        // If the write fails, the command stays in the in-process queue with no
                        // reply to come, so the link is reported lost as the listener reports it;
                        // the shutdown that follows drops the queue (see Disconnect).
                        try
                        {
                            await _transportProvider.WriteAsync(command.CommandBytes, _cancellationToken).ConfigureAwait(false);
                        }
                        catch (Exception ex) when (!(ex is OperationCanceledException || ex is ObjectDisposedException))
                        {
                            _messageBus.Publish(new ConnectionLostWhisper(_sessionId, "Request Queue Listener Exception", ActionResults.None, ex));
                            throw;
                        }

                        // The count is raised only after a successful write. A failed write
                        // rethrows above and skips this step.
                        lock (Locker)
                        {
                            OutstandingPanelRequests = OutstandingPanelRequests + 1;
                        }
                        Log.Info($"[{command.TransactionId}]: <{_sessionId}> - command '{command.CommandBytes.ToFormattedString()}' sent to Panel");
                        _sessionLog.LogSend(command.CommandBytesForDisplay(), command.CommandDescription);
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Info($"{_sessionId} - Cancel detected in request queue listener");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }, _cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Limiter polls every 100 ms until the outstanding count is below maxThreshold. If the
        /// count is already below the threshold, it returns at once.
        /// </summary>
        internal async Task Limiter(int maxThreshold)
        {
            while (OutstandingPanelRequests >= maxThreshold)
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    Log.Info($"<{_sessionId}> - Canceling Limiter");
                    // On cancellation, Limiter resets the count to zero, which also publishes the
                    // change, and then returns so the request loop can observe the cancellation.
                    OutstandingPanelRequests = 0;
                    return;
                }
                Log.Info($"<{_sessionId}> - Waiting for requests ({OutstandingPanelRequests}) to be below {maxThreshold}");
                // If cancellation happens during the delay, it throws OperationCanceledException,
                // which the request loop's cancellation catch handles.
                await Task.Delay(TimeSpan.FromMilliseconds(100), _cancellationToken).ConfigureAwait(false);
            }

            Log.Info($" <{_sessionId}> -No wait. Requests count is {OutstandingPanelRequests}");
        }
    }
}
