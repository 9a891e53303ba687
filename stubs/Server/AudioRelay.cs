// Stand-in of the audio server (push-to-talk): relays the audio packets of the clients of a channel at
// /ws/v1/lannera/{channelId}?name=NAME, one packet per binary WebSocket message, encoded by
// DalraRix.AudioServer.Core's PacketConverter.
using System.Net.WebSockets;
using System.Text;
using DalraRix.AudioServer.Core;
using DalraRix.AudioServer.Core.Packets;
using DalraRix.AudioServer.Core.Packets.Interfaces;
using DalraRix.AudioServer.Core.Packets.Models;

namespace Server;

public static class AudioRelay
{
    /// <summary>
    /// A client gets BasicConnect, then ClientConnect for each client already in its channel (and
    /// ClientStatus for one that is sending), and they get its ClientConnect. Its audio chunks go to the
    /// others, framed by ClientStatus(id, true) and, 300 ms after its last chunk, ClientStatus(id, false).
    /// Each client gets BasicAlive every 5 s and BasicStatus when its outgoing audio backs up or drains;
    /// when it leaves, the others get ClientDisconnect. Stopping the server drops every link.
    /// </summary>
    public static void MapAudioRelay(this WebApplication app)
    {
        var relay = new Relay();

        app.UseWebSockets();
        app.Map("/ws/v1/lannera/{channelId}", async context =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            var channelId = (string)context.Request.RouteValues["channelId"]!;
            var name = context.Request.Query["name"].ToString();

            using var socket = await context.WebSockets.AcceptWebSocketAsync().ConfigureAwait(false);
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, app.Lifetime.ApplicationStopping);

            await relay.RunAsync(channelId, name, socket, stop.Token).ConfigureAwait(false);
        });
    }

    private sealed class Relay
    {
        private static readonly TimeSpan RunEnd = TimeSpan.FromMilliseconds(300);

        private readonly Dictionary<string, List<Peer>> _channels = new();
        private readonly object _syncRoot = new();
        private int _lastId;

        public async Task RunAsync(string channelId, string name, WebSocket socket, CancellationToken token)
        {
            var peer = new Peer(Interlocked.Increment(ref _lastId), Fit(name), socket);
            Join(channelId, peer);

            using var sending = CancellationTokenSource.CreateLinkedTokenSource(token);
            var sender = peer.SendAsync(now => EndRun(channelId, peer, now), sending.Token);

            try
            {
                var buffer = new byte[PacketConverter.MaxLength];

                while (true)
                {
                    var count = 0;
                    ValueWebSocketReceiveResult result;

                    do
                    {
                        if (count == buffer.Length)
                        {
                            await socket.CloseAsync(WebSocketCloseStatus.MessageTooBig, null, token).ConfigureAwait(false);
                            return;
                        }

                        result = await socket.ReceiveAsync(buffer.AsMemory(count), token).ConfigureAwait(false);
                        count += result.Count;
                    } while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, token).ConfigureAwait(false);
                        return;
                    }

                    // Only audio is relayed; the client's BasicAlive needs no answer.
                    if (PacketConverter.Deserialize(buffer, count) is AudioChunk chunk)
                    {
                        Forward(channelId, peer, chunk);
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException)
            {
                // The client dropped the link, or the server is stopping.
            }
            finally
            {
                Leave(channelId, peer);
                sending.Cancel();
                await sender.ConfigureAwait(false);
                peer.Dispose();
            }
        }

        /// <summary>The name as far as it fits in a ClientConnect (4-byte id, 1-byte length, 123 bytes).</summary>
        private static string Fit(string name)
        {
            while (Encoding.UTF8.GetByteCount(name) > 123)
            {
                name = name[..^1];
            }

            return name;
        }

        private void Join(string channelId, Peer peer)
        {
            lock (_syncRoot)
            {
                if (!_channels.TryGetValue(channelId, out var peers))
                {
                    _channels[channelId] = peers = [];
                }

                peer.Send(new BasicConnect());

                foreach (var other in peers)
                {
                    peer.Send(new ClientConnect(other.Id, other.Name));

                    // The client counts runs by their start and end, so it must see a run already going.
                    if (other.IsSending)
                    {
                        peer.Send(new ClientStatus(other.Id, true));
                    }

                    other.Send(new ClientConnect(peer.Id, peer.Name));
                }

                peers.Add(peer);
            }
        }

        private void Leave(string channelId, Peer peer)
        {
            lock (_syncRoot)
            {
                var peers = _channels[channelId];
                peers.Remove(peer);

                if (peers.Count == 0)
                {
                    _channels.Remove(channelId);
                }

                if (peer.IsSending)
                {
                    peer.IsSending = false;
                    Broadcast(peers, new ClientStatus(peer.Id, false));
                }

                Broadcast(peers, new ClientDisconnect(peer.Id));
            }
        }

        private void Forward(string channelId, Peer peer, AudioChunk chunk)
        {
            lock (_syncRoot)
            {
                var others = _channels[channelId].Where(other => other != peer).ToList();
                peer.LastChunk = DateTime.UtcNow;

                if (!peer.IsSending)
                {
                    peer.IsSending = true;
                    Broadcast(others, new ClientStatus(peer.Id, true));
                }

                Broadcast(others, chunk);
            }
        }

        /// <summary>Ends the peer's run of chunks once none has come for a while.</summary>
        private void EndRun(string channelId, Peer peer, DateTime now)
        {
            lock (_syncRoot)
            {
                if (peer.IsSending && now - peer.LastChunk >= RunEnd && _channels.TryGetValue(channelId, out var peers))
                {
                    peer.IsSending = false;
                    Broadcast(peers.Where(other => other != peer), new ClientStatus(peer.Id, false));
                }
            }
        }

        private static void Broadcast(IEnumerable<Peer> peers, IPacket packet)
        {
            foreach (var peer in peers)
            {
                peer.Send(packet);
            }
        }
    }

    /// <summary>
    /// One client: its outgoing queue, in the order the packets were relayed (so that a run's end does not
    /// pass its last chunks), and the loop that sends it. IsSending and LastChunk are kept under the
    /// relay's lock.
    /// </summary>
    private sealed class Peer(int id, string name, WebSocket socket) : IDisposable
    {
        /// <summary>Held packets past which a chunk is dropped (0.8 s of audio).</summary>
        private const int AudioCapacity = 50;

        /// <summary>Held packets that make the link degraded, and the count it is fine again at.</summary>
        private const int DegradedMark = 25;
        private const int DrainedMark = 5;

        private static readonly TimeSpan AliveInterval = TimeSpan.FromSeconds(5);

        private readonly PacketQueue _queue = new(1875, 0);
        private readonly object _syncRoot = new();
        private bool _isDegraded;

        public int Id { get; } = id;

        public string Name { get; } = name;

        public bool IsSending { get; set; }

        public DateTime LastChunk { get; set; }

        public void Dispose()
        {
            _queue.Dispose();
        }

        public void Send(IPacket packet)
        {
            if (packet is AudioChunk && _queue.Count >= AudioCapacity)
            {
                return;
            }

            _queue.TryEnqueue(packet);
            MarkStatus();
        }

        /// <summary>Sends until cancelled or the link fails; calls tick at least every 100 ms.</summary>
        public async Task SendAsync(Action<DateTime> tick, CancellationToken token)
        {
            var buffer = new byte[PacketConverter.MaxLength];
            var nextAlive = DateTime.UtcNow + AliveInterval;

            try
            {
                while (!token.IsCancellationRequested)
                {
                    var now = DateTime.UtcNow;

                    if (now >= nextAlive)
                    {
                        nextAlive = now + AliveInterval;
                        _queue.TryEnqueue(new BasicAlive());
                    }

                    tick(now);

                    if (_queue.TryDequeue(out var packet))
                    {
                        await socket.SendAsync(PacketConverter.Serialize(packet!, buffer), WebSocketMessageType.Binary, true, token).ConfigureAwait(false);
                        MarkStatus();
                    }
                    else
                    {
                        await Task.WhenAny(_queue.WaitAsync(), Task.Delay(100, token)).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException or OperationCanceledException or ObjectDisposedException)
            {
                // The receiving side sees the same failure and ends the peer.
            }
        }

        private void MarkStatus()
        {
            lock (_syncRoot)
            {
                var count = _queue.Count;

                if (_isDegraded ? count <= DrainedMark : count >= DegradedMark)
                {
                    _isDegraded = !_isDegraded;
                    _queue.TryEnqueue(new BasicStatus(_isDegraded));
                }
            }
        }
    }
}
