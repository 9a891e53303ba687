/*
 * Receives WebSocket messages in a background loop and joins their fragments in one buffer. Each
 * complete message is deserialized and placed in either an audio queue or an event queue, and
 * AudioClient drains both through TryDequeue. The loop stops on cancellation or on the first
 * error, logs the cause, and is not restarted.
 */
using DalraRix.AudioServer.Core;
using DalraRix.AudioServer.Core.Extensions;
using DalraRix.AudioServer.Core.Interfaces;
using DalraRix.AudioServer.Core.Packets;
using DalraRix.AudioServer.Core.Packets.Interfaces;
using DalraRix.AudioServer.Core.Packets.Models;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace DalraRix.AudioServer.Client
{
    public class AudioClientReader : IDisposable, IProcessorAsync
    {
        private readonly PacketQueue _audioQueue;
        private readonly Canceller _canceller;
        private readonly PacketQueue _eventQueue;
        private readonly Interfaces.ILogReceiver _logReceiver;
        private readonly WebSocket _socket;
        private bool _isDisposed;

        public AudioClientReader(Canceller canceller, Interfaces.ILogReceiver logReceiver, WebSocket socket)
        {
            // Both queues take up to 1875 packets (30 s of 16 ms chunks); audio comes out only
            // once 10 chunks are buffered.
            _audioQueue = new PacketQueue(1875, 10);
            _canceller = canceller;
            _eventQueue = new PacketQueue(1875, 0);
            _logReceiver = logReceiver;
            _socket = socket;
            this.StartBackgroundProcessor(canceller.Token);
        }

        ~AudioClientReader() => Dispose(false);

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
        /// Clears only buffered audio; events already queued are kept.
        /// </summary>
        public void Reset() => _audioQueue.Reset();

        /// <summary>
        /// Events come first: audio is dequeued only when the event queue is empty, so a status
        /// packet never waits behind buffered audio.
        /// </summary>
        public bool TryDequeue(out IPacket? packet) => _eventQueue.TryDequeue(out packet) || _audioQueue.TryDequeue(out packet);

        /// <summary>
        /// AudioChunk goes to the audio queue; every other packet type goes to the event queue.
        /// </summary>
        private bool TryEnqueue(IPacket packet) => packet is AudioChunk ? _audioQueue.TryEnqueue(packet) : _eventQueue.TryEnqueue(packet);

        public async Task ProcessAsync()
        {
            try
            {
                // One buffer serves the reader's whole lifetime. count is the space left, and
                // offset is the bytes gathered so far for the current message.
                var buffer = new byte[PacketConverter.MaxLength];

                var count = buffer.Length;
                var offset = 0;

                while (!_canceller.Token.IsCancellationRequested)
                {
                    // A message that fills the whole buffer without EndOfMessage leaves count at
                    // 0. It is rejected as too long rather than issuing a zero-length receive.
                    if (count == 0)
                        throw new InvalidDataException();

                    var segment = new ArraySegment<byte>(buffer, offset, count);

                    var result = await _socket.ReceiveAsync(segment, _canceller.Token).ConfigureAwait(false);

                    count -= result.Count;
                    offset += result.Count;

                    if (result.EndOfMessage)
                    {
                        // offset now equals the message's total length; for example, fragments of
                        // 100 and 40 bytes give 140.
                        var packet = PacketConverter.Deserialize(buffer, offset);

                        // A null result is skipped, while a queue that refuses the packet is
                        // treated as invalid data and ends the reader.
                        if (packet is not null && !TryEnqueue(packet))
                            throw new InvalidDataException();

                        count = buffer.Length;
                        offset = 0;
                    }
                }
            }
            catch (InvalidDataException)
            {
                _logReceiver.LogTrace(nameof(AudioClientReader), "Invalid data");
            }
            catch (OperationCanceledException)
            {
                _logReceiver.LogTrace(nameof(AudioClientReader), "Operation canceled");
            }
            catch (WebSocketException) when (_socket.State >= WebSocketState.CloseSent)
            {
                return;
            }
            catch (WebSocketException)
            {
                _logReceiver.LogTrace(nameof(AudioClientReader), "Socket exception");
            }
            catch (Exception exception)
            {
                _logReceiver.LogError(nameof(AudioClientReader), exception.ToString());
            }
        }
    }
}
