using System.Net.WebSockets;
using System.Threading.Channels;
using DalraRix.AudioServer.Client;
using DalraRix.AudioServer.Client.Interfaces;
using DalraRix.AudioServer.Client.Packets;
using DalraRix.AudioServer.Core.Packets.Interfaces;
using DalraRix.AudioServer.Core.Packets.Models;
using Server;
using Xunit;

namespace App.Tests.PushToTalk;

public sealed class AudioRelayTests
{
    [Fact]
    public async Task TwoClientsOfAChannelHearEachOtherThroughTheRelay()
    {
        await using var app = ServerApp.Create(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        var url = app.Urls.First().Replace("http://", "ws://") + "/ws/v1/lannera/7?name=";

        using var alice = new AudioPeer();
        await alice.ConnectAsync(url + "alice");
        await alice.NextAsync<BasicConnect>();
        using var bob = new AudioPeer();
        await bob.ConnectAsync(url + "bob");

        Assert.Equal("bob", (await alice.NextAsync<ClientConnect>()).Name);
        var aliceId = await bob.NextAsync<ClientConnect>();
        Assert.Equal("alice", aliceId.Name);

        // Ten chunks: what the sender's queue holds, and what the receiver buffers before playing.
        var sent = Enumerable.Range(0, 10).Select(i => Enumerable.Repeat((byte)i, 128).ToArray()).ToList();
        sent.ForEach(alice.Client!.Send);

        Assert.Equal(new ClientStatus(aliceId.Id, true), await bob.NextAsync<ClientStatus>());
        Assert.Equal(new ClientStatus(aliceId.Id, false), await bob.NextAsync<ClientStatus>());
        Assert.Equal(sent, bob.Audio);
        Assert.Empty(alice.Audio);

        alice.Dispose();
        Assert.Equal(aliceId.Id, (await bob.NextAsync<ClientDisconnect>()).Id);

        await app.StopAsync();
        await bob.NextAsync<BasicDisconnect>();
        Assert.Empty(alice.Errors.Concat(bob.Errors));
    }
}

/// <summary>An AudioClient whose received audio and events the test reads.</summary>
internal sealed class AudioPeer : IAudioReceiver, IEventReceiver, ILogReceiver, IDisposable
{
    private readonly Channel<IPacket> _events = Channel.CreateUnbounded<IPacket>();
    private WebSocket? _socket;

    public List<byte[]> Audio { get; } = [];

    public AudioClient? Client { get; private set; }

    public async Task ConnectAsync(string url)
    {
        var socket = new ClientWebSocket();
        _socket = socket;
        await socket.ConnectAsync(new Uri(url), CancellationToken.None);
        Start(socket);
    }

    public void Start(WebSocket socket) => Client = new AudioClient(this, this, this, socket);

    /// <summary>The next event of that type, skipping others; fails after 5 s.</summary>
    public async Task<T> NextAsync<T>() where T : IPacket
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        while (true)
        {
            if (await _events.Reader.ReadAsync(timeout.Token) is T packet)
            {
                return packet;
            }
        }
    }

    public void Receive(byte[] chunk)
    {
        lock (Audio)
        {
            Audio.Add(chunk);
        }
    }

    public void Receive(IPacket packet) => _events.Writer.TryWrite(packet);

    public List<string> Errors { get; } = [];

    public void LogError(string source, string message) => Errors.Add($"{source}: {message}");

    public void LogTrace(string source, string message)
    {
    }

    public void Dispose()
    {
        Client?.Dispose();
        _socket?.Dispose();
    }
}
