/*
 * Checks the push-to-talk audio layer. PacketConverter must turn each packet into bytes and back,
 * and decode only an exact-length, known encoding. PacketQueue bounds its size and holds packets
 * back until a start count is reached, both at first and after Reset. The last test drives a real
 * AudioClient through AudioPeer, which collects the client's events in a channel. It runs over
 * GatedSocket, which stalls every send until the test opens its gate, so a backed-up writer and
 * its recovery can be staged in order.
 */
using System.Diagnostics;
using System.Net.WebSockets;
using System.Threading.Channels;
using DalraRix.AudioServer.Client;
using DalraRix.AudioServer.Client.Interfaces;
using DalraRix.AudioServer.Core;
using DalraRix.AudioServer.Core.Packets;
using DalraRix.AudioServer.Core.Packets.Interfaces;
using DalraRix.AudioServer.Core.Packets.Models;
using Xunit;

namespace App.Tests.PushToTalk;

public sealed class AudioRulesTests
{
    /// <summary>
    /// Control packets with no argument, a flag, a number, or a number with a non-ASCII string, so
    /// each encoding shape gets its own round trip.
    /// </summary>
    public static TheoryData<IPacket> Packets => [new BasicConnect(), new BasicAlive(), new BasicStatus(true), new ClientConnect(3, "Zoë"), new ClientDisconnect(3), new ClientStatus(3, true)];

    [Theory]
    [MemberData(nameof(Packets))]
    public void EachPacketComesBackFromItsEncoding(IPacket packet)
    {
        // A full 128-byte audio chunk encodes to exactly 129 bytes, as the next test asserts, so
        // this buffer fits every message used here.
        var buffer = new byte[129];
        var message = PacketConverter.Serialize(packet, buffer);

        Assert.Equal(packet, PacketConverter.Deserialize(buffer, message.Count));
        // One trailing byte beyond the encoded length must make decoding return null, so the test
        // requires an exact length, not just a valid prefix.
        Assert.Null(PacketConverter.Deserialize(buffer, message.Count + 1));
    }

    [Fact]
    public void AudioFillsAMessageAndUnknownOrShortDataIsNoPacket()
    {
        var buffer = new byte[129];
        var chunk = Enumerable.Range(0, 128).Select(i => (byte)i).ToArray();

        // A 128-byte chunk takes 129 bytes, filling the buffer. A 129-byte chunk would need 130,
        // so Serialize must throw InvalidDataException.
        Assert.Equal(129, PacketConverter.Serialize(new AudioChunk(chunk), buffer).Count);
        Assert.Equal(chunk, Assert.IsType<AudioChunk>(PacketConverter.Deserialize(buffer, 129)).Buffer);
        Assert.Throws<InvalidDataException>(() => PacketConverter.Serialize(new AudioChunk(new byte[129]), buffer));

        var count = PacketConverter.Serialize(new ClientStatus(3, true), buffer).Count;
        // Cutting a valid encoding short by one byte and overwriting its first byte with 0xFF must
        // each give null, not a packet or an exception.
        Assert.Null(PacketConverter.Deserialize(buffer, count - 1));
        buffer[0] = 0xFF;
        Assert.Null(PacketConverter.Deserialize(buffer, count));
    }

    [Fact]
    public async Task QueueRefusesWhenFullAndWakesItsReader()
    {
        // Capacity 2 and a start count of 0, so a packet is readable as soon as it is queued.
        using var queue = new PacketQueue(2, 0);
        // The wait is taken before anything is queued, so the test shows that the first enqueue
        // completes a pending wait.
        var waiting = queue.WaitAsync();
        Assert.False(waiting.IsCompleted);

        Assert.True(queue.TryEnqueue(new BasicAlive()));
        await waiting.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.True(queue.TryEnqueue(new BasicAlive()));
        // A third packet exceeds capacity 2: TryEnqueue returns false and the count stays at 2.
        Assert.False(queue.TryEnqueue(new BasicAlive()));
        Assert.Equal(2, queue.Count);
    }

    [Fact]
    public void QueueBuffersBeforeTheFirstPacketAndAgainAfterReset()
    {
        // With a start count of 3, TryDequeue fails while only two packets are queued, then yields
        // them in arrival order.
        using var queue = new PacketQueue(10, 3);
        var first = new ClientDisconnect(1);
        queue.TryEnqueue(first);
        queue.TryEnqueue(new ClientDisconnect(2));
        Assert.False(queue.TryDequeue(out _));

        queue.TryEnqueue(new ClientDisconnect(3));
        Assert.True(queue.TryDequeue(out var packet));
        Assert.Same(first, packet);
        Assert.True(queue.TryDequeue(out _));

        // Reset empties the queue and re-arms the start count, so a single packet afterwards is
        // held back again.
        queue.Reset();
        Assert.Equal(0, queue.Count);
        queue.TryEnqueue(first);
        Assert.False(queue.TryDequeue(out _));
    }

    [Fact]
    public async Task BackedUpSendsDegradeTheLinkAndDrainingRestoresIt()
    {
        var socket = new GatedSocket();
        using var peer = new AudioPeer();
        peer.Start(socket);

        // The first chunk holds the writer in its send; the next ten fill its queue.
        peer.Client!.Send(new byte[128]);
        await socket.Sending.Task.WaitAsync(TimeSpan.FromSeconds(5));
        for (var i = 0; i < 10; i++)
        {
            peer.Client.Send(new byte[128]);
        }

        // With the writer stuck and its queue full, the client must raise a degraded BasicStatus.
        // Opening the gate lets the sends finish, and a non-degraded status must follow.
        Assert.True((await peer.NextAsync<BasicStatus>()).IsDegraded);
        socket.Gate.SetResult();
        Assert.False((await peer.NextAsync<BasicStatus>()).IsDegraded);
    }

    /// <summary>An open socket that receives nothing and holds every send until its gate opens.</summary>
    private sealed class GatedSocket : WebSocket
    {
        /// <summary>
        /// Completed by the test to release the send that is waiting and every later one.
        /// </summary>
        public TaskCompletionSource Gate { get; } = new();

        /// <summary>
        /// Completed by the first send, which tells the test the writer is blocked before it fills
        /// the queue.
        /// </summary>
        public TaskCompletionSource Sending { get; } = new();

        public override WebSocketCloseStatus? CloseStatus => null;

        public override string? CloseStatusDescription => null;

        public override WebSocketState State => WebSocketState.Open;

        public override string? SubProtocol => null;

        public override void Abort()
        {
        }

        public override Task CloseAsync(WebSocketCloseStatus status, string? description, CancellationToken token) => Task.CompletedTask;

        public override Task CloseOutputAsync(WebSocketCloseStatus status, string? description, CancellationToken token) => Task.CompletedTask;

        public override void Dispose()
        {
        }

        public override async Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken token)
        {
            // Never returns data. The delay only ends when the client cancels the token, which
            // surfaces as a cancellation exception.
            await Task.Delay(Timeout.Infinite, token);
            throw new UnreachableException();
        }

        public override Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType type, bool endOfMessage, CancellationToken token)
        {
            // TrySetResult is used because every send reaches this line. The returned task
            // completes when the gate opens or the token is cancelled.
            Sending.TrySetResult();
            return Gate.Task.WaitAsync(token);
        }
    }
}

/// <summary>An AudioClient whose events the test reads.</summary>
internal sealed class AudioPeer : IAudioReceiver, IEventReceiver, ILogReceiver, IDisposable
{
    /// <summary>
    /// Unbounded, so Receive never drops an event while the test is not reading.
    /// </summary>
    private readonly Channel<IPacket> _events = Channel.CreateUnbounded<IPacket>();

    public AudioClient? Client { get; private set; }

    /// <summary>
    /// The peer passes itself as each of the three receivers, so events, audio and logs all land
    /// here.
    /// </summary>
    public void Start(WebSocket socket) => Client = new AudioClient(this, this, this, socket);

    /// <summary>The next event of that type, skipping others; fails after 5 s.</summary>
    public async Task<T> NextAsync<T>() where T : IPacket
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        while (true)
        {
            // Events of other types are read and discarded. If no T arrives in time, ReadAsync
            // throws OperationCanceledException and the test fails.
            if (await _events.Reader.ReadAsync(timeout.Token) is T packet)
            {
                return packet;
            }
        }
    }

    public void Receive(byte[] chunk)
    {
    }

    /// <summary>
    /// On an unbounded channel TryWrite succeeds unless the writer is completed, and this class
    /// never completes it.
    /// </summary>
    public void Receive(IPacket packet) => _events.Writer.TryWrite(packet);

    public void LogError(string source, string message)
    {
    }

    public void LogTrace(string source, string message)
    {
    }

    public void Dispose() => Client?.Dispose();
}
