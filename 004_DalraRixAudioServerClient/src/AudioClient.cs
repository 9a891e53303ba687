/*
 * Runs one audio session over a WebSocket. A reader and a writer share one Canceller, and Process
 * loops over the traffic: it drains received packets, hands audio chunks and events to the
 * receivers, and tracks degraded state and how many peers are streaming. It also queues heartbeats
 * and reports a disconnect when the peer goes silent or the socket closes. Send queues outgoing
 * audio on the writer.
 */
using DalraRix.AudioServer.Core;
using DalraRix.AudioServer.Core.Extensions;
using DalraRix.AudioServer.Core.Interfaces;
using DalraRix.AudioServer.Core.Packets;
using DalraRix.AudioServer.Core.Packets.Interfaces;
using DalraRix.AudioServer.Core.Packets.Models;
using System;
using System.Net.WebSockets;

namespace DalraRix.AudioServer.Client
{
    public class AudioClient : IDisposable, IProcessor
    {
        /// <summary>
        /// Its token controls the reader and writer loops and is passed to each Looper.Tick in
        /// Process, so one Cancel in Dispose reaches all three.
        /// </summary>
        private readonly Canceller _canceller;
        private readonly AudioClientContext _context;
        private readonly AudioClientReader _reader;
        private readonly WebSocket _socket;
        private readonly AudioClientWriter _writer;
        private bool _isDisposed;

        public AudioClient(Interfaces.IAudioReceiver audioReceiver, Interfaces.IEventReceiver eventReceiver, Interfaces.ILogReceiver logReceiver, WebSocket socket)
        {
            _canceller = new Canceller();
            _context = new AudioClientContext(audioReceiver, eventReceiver, logReceiver);
            _reader = new AudioClientReader(_canceller, logReceiver, socket);
            _socket = socket;
            _writer = new AudioClientWriter(_canceller, logReceiver, socket);
            // Every field is assigned before this call, because Process reads the reader, writer,
            // socket and context.
            this.StartBackgroundProcessor();
        }

        ~AudioClient() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose cancels and releases the reader and writer; the finalizer path
        /// only sets the flag. Cancel runs before the queues are disposed, and a second call does
        /// nothing because of the flag.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !_isDisposed)
            {
                _canceller.Cancel();
                _reader.Dispose();
                _writer.Dispose();
            }
            _isDisposed = true;
        }

        /// <summary>
        /// The result of TryEnqueue is ignored, so a chunk the writer's audio queue refuses is
        /// dropped without notice.
        /// </summary>
        public void Send(byte[] chunk) => _writer.TryEnqueue(new AudioChunk(chunk));

        /// <summary>
        /// Acts as heartbeat and watchdog: a BasicAlive is queued every 5 s, and a BasicAlive from
        /// the peer must arrive at least every 10 s or the session is reported as disconnected.
        /// </summary>
        public void Process()
        {
            var looper = new Looper();
            var isDegraded = false;
            var peerIsDegraded = false;

            var connectionTimer = DateTime.UtcNow.AddSeconds(10);
            var aliveTimer = DateTime.UtcNow.AddSeconds(5);

            // Counts ClientStatus packets with IsSending true minus those with false. While the
            // count is exactly zero, the reader's buffered audio is reset on each tick.
            var streamingCount = 0;

            while (looper.Tick(_canceller.Token))
            {
                try
                {
                    // One timestamp per tick, so every packet in this batch moves the connection
                    // deadline from the same instant.
                    var timestamp = DateTime.UtcNow;

                    while (_reader.TryDequeue(out var packet) && packet is not null)
                    {
                        switch (packet)
                        {
                            case AudioChunk chunk:
                                {
                                    _context.Receive(chunk.Buffer);
                                }
                                break;
                            case BasicAlive _:
                                {
                                    connectionTimer = timestamp.AddSeconds(10);
                                }
                                break;
                            case BasicStatus status:
                                {
                                    peerIsDegraded = status.IsDegraded;
                                }
                                break;
                            case ClientStatus client:
                                {
                                    // A false status decrements, so the count can drop below zero
                                    // if a stop arrives without a matching start. Only exactly
                                    // zero triggers Reset.
                                    streamingCount += client.IsSending ? 1 : -1;

                                    _context.Receive(packet);
                                }
                                break;
                            default:
                                {
                                    _context.Receive(packet);
                                }
                                break;
                        }
                    }

                    // This is hysteresis. The client becomes degraded when the peer says so or the
                    // writer holds 10 or more chunks. It recovers only when the peer is clear and
                    // the writer is back to 5 or fewer. For example, the queue reaches 10,
                    // BasicStatus(true) is raised, and at 7 the state stays degraded.
                    if (isDegraded ? !peerIsDegraded && _writer.IsDrained : peerIsDegraded || _writer.IsFull)
                    {
                        isDegraded = !isDegraded;

                        // The status goes to the local event receiver, not to the peer.
                        _context.Receive(new BasicStatus(isDegraded));
                    }

                    // CloseSent and every later WebSocketState value (CloseReceived, Closed,
                    // Aborted) count as closed.
                    if (timestamp >= connectionTimer || _socket.State >= WebSocketState.CloseSent)
                    {
                        _context.Receive(new Packets.BasicDisconnect());
                        break;
                    }

                    if (aliveTimer < timestamp)
                    {
                        aliveTimer = timestamp.AddSeconds(5);

                        _writer.TryEnqueue(new BasicAlive());
                    }

                    if (streamingCount == 0)
                        _reader.Reset();
                }
                catch (Exception exception)
                {
                    // An exception ends the loop without delivering BasicDisconnect.
                    _context.LogError(nameof(AudioClient), exception.ToString());

                    break;
                }
            }
        }
    }
}
