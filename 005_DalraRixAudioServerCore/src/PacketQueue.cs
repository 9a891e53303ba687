using DalraRix.AudioServer.Core.Packets.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalraRix.AudioServer.Core
{
    /// <summary>
    /// A bounded packet queue shared by one writing and one reading thread. With a buffer count
    /// above 0 nothing comes out until that many packets are held, again after each Reset.
    /// </summary>
    public class PacketQueue : IDisposable
    {
        private readonly int _bufferCount;
        private readonly int _capacity;
        private readonly Queue<IPacket> _packets;
        private readonly object _syncRoot;
        private bool _isBuffering;
        private bool _isDisposed;
        private TaskCompletionSource? _signal;

        public PacketQueue(int capacity, int bufferCount)
        {
            _bufferCount = bufferCount;
            _capacity = capacity;
            _packets = new Queue<IPacket>();
            _syncRoot = new object();
            _isBuffering = bufferCount > 0;
        }

        public int Count
        {
            get
            {
                lock (_syncRoot)
                    return _packets.Count;
            }
        }

        /// <summary>
        /// Whether TryDequeue would hand out a packet; the caller holds the lock.
        /// </summary>
        private bool IsReady => _packets.Count > 0 && (!_isBuffering || _packets.Count >= _bufferCount);

        public void Dispose()
        {
            lock (_syncRoot)
            {
                _isDisposed = true;
                _packets.Clear();
                // Wakes anyone waiting, who then finds the queue empty.
                _signal?.TrySetResult();
                _signal = null;
            }
        }

        /// <summary>
        /// Drops every held packet and arms the initial buffering again.
        /// </summary>
        public void Reset()
        {
            lock (_syncRoot)
            {
                _packets.Clear();
                _isBuffering = _bufferCount > 0;
            }
        }

        /// <summary>
        /// False when the queue is full or disposed; the packet is then dropped.
        /// </summary>
        public bool TryEnqueue(IPacket packet)
        {
            lock (_syncRoot)
            {
                if (_isDisposed || _packets.Count >= _capacity)
                    return false;

                _packets.Enqueue(packet);

                if (IsReady)
                {
                    _signal?.TrySetResult();
                    _signal = null;
                }

                return true;
            }
        }

        public bool TryDequeue(out IPacket? packet)
        {
            lock (_syncRoot)
            {
                if (!IsReady)
                {
                    packet = null;
                    return false;
                }

                _isBuffering = false;
                packet = _packets.Dequeue();
                return true;
            }
        }

        /// <summary>
        /// Completes when a packet can be dequeued: at once if one can be now.
        /// </summary>
        public Task WaitAsync()
        {
            lock (_syncRoot)
            {
                if (_isDisposed || IsReady)
                    return Task.CompletedTask;

                _signal ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                return _signal.Task;
            }
        }
    }
}
