/*
 * Sends queued packets over the WebSocket from a background loop. Audio and events sit in separate
 * queues; each pass sends at most one of each, then waits until either queue or the shared
 * Canceller signals. IsDrained and IsFull expose the audio backlog, which AudioClient uses for its
 * degraded state.
 */
using DalraRix.AudioServer.Core;
using DalraRix.AudioServer.Core.Extensions;
using DalraRix.AudioServer.Core.Interfaces;
using DalraRix.AudioServer.Core.Packets;
using DalraRix.AudioServer.Core.Packets.Interfaces;
using DalraRix.AudioServer.Core.Packets.Models;
using System;
using System.Net.WebSockets;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace DalraRix.AudioServer.Client
{
    public class AudioClientWriter : IDisposable, IProcessorAsync
    {
        private readonly PacketQueue _audioQueue;
        private readonly Canceller _canceller;
        private readonly PacketQueue _eventQueue;
        private readonly Interfaces.ILogReceiver _logReceiver;
        private readonly WebSocket _socket;
        private bool _isDisposed;

        public AudioClientWriter(Canceller canceller, Interfaces.ILogReceiver logReceiver, WebSocket socket)
        {
            // The audio limit matches the IsFull threshold of 10.
            _audioQueue = new PacketQueue(10, 0);
            _canceller = canceller;
            _eventQueue = new PacketQueue(1, 0);
            _logReceiver = logReceiver;
            _socket = socket;
            this.StartBackgroundProcessor(canceller.Token);
        }

        ~AudioClientWriter() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !_isDisposed)
            {
                _audioQueue.Dispose();
                _eventQueue.Dispose();
            }
            _isDisposed = true;
        }

        /// <summary>
        /// Returns false when the target queue refuses the packet; AudioClient ignores this result
        /// for both audio and heartbeats.
        /// </summary>
        public bool TryEnqueue(IPacket packet) => packet is AudioChunk ? _audioQueue.TryEnqueue(packet) : _eventQueue.TryEnqueue(packet);

        private async Task SendAsync(byte[] buffer, IPacket packet)
        {
            // Serializes into the shared buffer. This works because each send is awaited before
            // the next packet is serialized.
            var segment = PacketConverter.Serialize(packet, buffer);

            // Every packet goes out as one complete binary message, which matches the reader's
            // EndOfMessage reassembly.
            await _socket.SendAsync(segment, WebSocketMessageType.Binary, true, _canceller.Token).ConfigureAwait(false);
        }

        [JsonPropertyName("isDrained")]
        public bool IsDrained => _audioQueue.Count <= 5;

        [JsonPropertyName("isFull")]
        public bool IsFull => _audioQueue.Count >= 10;

        public async Task ProcessAsync()
        {
            try
            {
                var buffer = new byte[PacketConverter.MaxLength];

                // Fetched once and reused in each WhenAny, so cancellation wakes the loop even
                // while both queues are idle.
                var cancellationTask = _canceller.Task;

                while (!_canceller.Token.IsCancellationRequested)
                {
                    // Audio is sent before the event in the same pass. Sending one of each per
                    // pass means a steady audio stream cannot hold back events.
                    if (_audioQueue.TryDequeue(out var audioPacket) && audioPacket is not null)
                        await SendAsync(buffer, audioPacket).ConfigureAwait(false);

                    if (_eventQueue.TryDequeue(out var eventPacket) && eventPacket is not null)
                        await SendAsync(buffer, eventPacket).ConfigureAwait(false);

                    // New wait tasks are created on each pass; WhenAny returns on the first, and
                    // the loop then rechecks both queues.
                    var audioTask = _audioQueue.WaitAsync();
                    var eventTask = _eventQueue.WaitAsync();

                    await Task.WhenAny(audioTask, cancellationTask, eventTask).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                _logReceiver.LogTrace(nameof(AudioClientWriter), "Operation canceled");
            }
            catch (WebSocketException) when (_socket.State >= WebSocketState.CloseSent)
            {
                return;
            }
            catch (WebSocketException)
            {
                _logReceiver.LogTrace(nameof(AudioClientWriter), "Socket exception");
            }
            catch (Exception exception)
            {
                _logReceiver.LogError(nameof(AudioClientWriter), exception.ToString());
            }
        }
    }
}
