/*
 * Runs two device sessions against the server's audio endpoint. A connect to an empty channel id
 * first checks the retry events; then both phones join channel 101, one talks with a generated
 * tone as its microphone, and the other must show the sender's status and receive audio that is
 * not silence. Finally the server stops and restarts on the same address, and the listener must
 * disconnect, keep trying and connect again.
 */
using Server;

namespace App.Tests.Jobs;

/// <summary>Push-to-talk between two phones through the audio server stand-in.</summary>
public sealed class PushToTalkPhonesTests
{
    /// <summary>
    /// Prefix of a pushToTalk page event line; each wait appends the event name.
    /// </summary>
    private const string Event = @"^js: \(typeof oni !== 'undefined' && oni\.dispatchEvent\('pushToTalk\.";

    [Fact]
    public async Task OnePhoneTalksTheOtherHearsAndBothRetryWhenTheServerStops()
    {
        var (server, url) = await DeviceSession.StartServerAsync();
        await using var _ = server;
        var data = server.Configuration["data"]!;
        // The audio server shares the server's host and port, over WebSocket.
        var audioServer = url.Replace("http://", "ws://");
        var tone = Path.GetTempFileName();
        // 48000 unsigned 8-bit samples of a sine with a 109-sample period around 128 and amplitude
        // 90, so values run from 38 to 218.
        File.WriteAllBytes(tone, [.. Enumerable.Range(0, 48000).Select(i => (byte)(128 + 90 * Math.Sin(i * 2 * Math.PI / 109)))]);
        await using var anna = DeviceSession.Start(audioServer, microphoneFile: tone);
        await using var bram = DeviceSession.Start(audioServer);
        // A channel the server lacks: one try every 500 ms, each announced, until the disconnect ends them at once.
        await bram.WaitAsync("^page: loaded");
        bram.Send("grant android.permission.RECORD_AUDIO");
        await bram.RequestAsync("pushToTalk.connectAsync", new { channelId = "", displayName = "Bram" });
        await Task.Delay(1200);
        await bram.RequestAsync("pushToTalk.disconnectAsync");
        await Task.Delay(500);
        // 1200 ms at one try every 500 ms gives a few tries; the range 1 to 6 leaves room for
        // timing.
        Assert.InRange(bram.Lines.Count(line => line.Contains("onBasicDisconnect'")), 1, 6);
        foreach (var (phone, name) in new[] { (anna, "Anna"), (bram, "Bram") })
        {
            await phone.WaitAsync("^page: loaded");
            phone.Send("grant android.permission.RECORD_AUDIO");
            await phone.RequestAsync("pushToTalk.connectAsync", new { channelId = "101", displayName = name });
            await phone.WaitAsync(Event + @"onBasicConnect'");
        }
        // Captures the talker's id as the listener sees it, for the status and disconnect patterns
        // below.
        var annaId = (await bram.WaitAsync(Event + @"onClientConnect', \{""id"":(\d+),""name"":""Anna""\}\)\)$")).Groups[1].Value;
        await anna.WaitAsync(Event + @"onClientConnect', \{""id"":\d+,""name"":""Bram""\}\)\)$");

        await anna.RequestAsync("pushToTalk.buttonAsync", new { isEnabled = true });
        await bram.WaitAsync(Event + $@"onClientStatus', \{{""id"":{annaId},""isSending"":true\}}\)\)$");
        await bram.WaitAsync(@"^media: speaker received \d+ bytes$");
        await anna.RequestAsync("pushToTalk.buttonAsync", new { isEnabled = false });
        await bram.WaitAsync(Event + $@"onClientStatus', \{{""id"":{annaId},""isSending"":false\}}\)\)$");
        // speaker.pcm holds what the listener received; any byte other than 0x80, the midpoint,
        // shows it was not silence.
        Assert.Contains(File.ReadAllBytes(Path.Combine(bram.DataDir, "speaker.pcm")), sample => sample != 0x80);

        await anna.RequestAsync("pushToTalk.disconnectAsync");
        await bram.WaitAsync(Event + $@"onClientDisconnect', \{{""id"":{annaId}\}}\)\)$");

        var mark = bram.Lines.Count;
        await server.StopAsync();
        await bram.WaitAsync(Event + "onBasicDisconnect'", mark);
        // Starting from the current count demands a fresh disconnect event after the first, so
        // retries go on.
        await bram.WaitAsync(Event + "onBasicDisconnect'", bram.Lines.Count); // the connector keeps trying
        // Same address and data file, so the connector finds the server where it keeps trying; the
        // wait below counts from before the stop.
        await using var again = ServerApp.Create(["--urls", url, "--data", data]);
        await again.StartAsync();
        await bram.WaitAsync(Event + "onBasicConnect'", mark);
    }
}
