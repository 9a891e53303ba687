/*
 * Drives the device process through its console and checks the lines it shows, often against an
 * in-process server whose memory records what the device sent. Each test starts a session with
 * StartAsync, which returns once the start page has loaded, then types commands with SendAsync,
 * which counts the shown lines first so the pattern is matched only against output that follows
 * the command. Sign-in stores the base URL before the token, either through the token handler or
 * as a plain stored value that starts nothing until a later broadcast. Notification ids are read
 * back from the shown lines and fed to later tap commands.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Server;

namespace App.Tests.Jobs;

/// <summary>
/// What the phone starts: lifecycle, the device update, session expiry, links, deep links and
/// notification taps, foreground services; each through the device console against the server stand-in.
/// </summary>
public sealed class PhoneTests
{
    /// <summary>
    /// The notification channel ids that tests match in bracketed notification lines and in the
    /// channels file of the data directory.
    /// </summary>
    private const string Alerts = "8b7491b4-1b63-493b-986c-fd34b4c410eb";
    private const string Messages = "355c0a83-8b77-40c1-b47c-e114681ed436";
    private const string SystemChannel = "c25d0fae-f0a4-4d32-92d2-a789bff7efd5";

    /// <summary>
    /// Builds a regex prefix for a page event dispatch with the parentheses escaped; the pattern
    /// stays open after the value, so the empty default matches any value while a caller can pass
    /// "290\\)" to pin the value's end.
    /// </summary>
    private static string Event(string name, string value = "") => $@"dispatchEvent\('{name}', {value}";

    private static async Task<DeviceSession> StartAsync(string? dataDir = null)
    {
        var device = DeviceSession.Start(dataDir: dataDir);
        // Every test's first request or command comes after this load line, so no input reaches
        // the device before the start page is up.
        await device.WaitAsync("^page: loaded file:///android_asset/index.html");
        return device;
    }

    /// <summary>Types the line and waits for the pattern among the lines shown after it.</summary>
    private static async Task<string> SendAsync(DeviceSession device, string line, string pattern, double seconds = 20)
    {
        // The count is taken before Send because the answer may show before WaitAsync starts
        // polling, and an earlier matching line, such as a previous blur, must not satisfy this
        // wait.
        var from = device.Lines.Count;
        device.Send(line);
        // Returns the matched text itself, so a caller can pull the notification id out of it with
        // Id.
        return (await device.WaitAsync(pattern, from, seconds)).Value;
    }

    private static async Task SignInAsync(DeviceSession device, string url, string token, bool session = true)
    {
        // The base URL is stored first so the token step that follows can reach the server at url.
        await device.RequestAsync("data.setAsync", new { key = "baseUrl", value = url });
        // With session true the token goes through token.setAsync, which the tests show starting
        // member services; otherwise it is written as a plain data key. Either request is awaited,
        // so the next step sees the stored values.
        await (session ? device.RequestAsync("token.setAsync", new { token }) : device.RequestAsync("data.setAsync", new { key = "token", value = token }));
    }

    /// <summary>
    /// Escapes URLs so characters such as '?', '.' and '+' match literally.
    /// </summary>
    private static string Escape(string text) => System.Text.RegularExpressions.Regex.Escape(text);

    /// <summary>
    /// Takes the second space-separated word: for "notification 12 [id]: text" that is "12".
    /// </summary>
    private static string Id(string notificationLine) => notificationLine.Split(' ')[1];

    /// <summary>
    /// Relaxed escaping leaves non-ASCII letters unescaped, so the text equals the literal expected
    /// JSON.
    /// </summary>
    private static string Json(System.Text.Json.Nodes.JsonNode? node) =>
        node!.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    [Fact]
    public async Task LifecycleKeysAndKeyboardReachThePage()
    {
        await using var device = await StartAsync();

        await SendAsync(device, "back", Event("backbutton"));
        await SendAsync(device, "pause", Event("blur"));
        await SendAsync(device, "resume", Event("focus"));
        // 800 px at density 2.75 is 290 dp; hidden is 0.
        await SendAsync(device, "keyboard 800", Event("keyboard", "290\\)"));
        await SendAsync(device, "keyboard 0", Event("keyboard", "0\\)"));
    }

    [Fact]
    public async Task DeviceUpdateOnResumeAndNewTokenAppliesTheForcingTenant()
    {
        var (app, url) = await DeviceSession.StartServerAsync();
        await using var _ = app;
        // Holds the device records the server received, keyed by push token.
        var memory = app.Services.GetRequiredService<ServerMemory>();
        await using var device = await StartAsync();
        // Setting the session sends nothing; the resume does.
        await SignInAsync(device, url, DeviceSession.Token(4, 21));
        Assert.Empty(memory.Devices);

        await SendAsync(device, "pause", Event("blur"));
        // The next lines read the server record without polling, so this test relies on the update
        // having arrived by the time this event shows.
        await SendAsync(device, "resume", Event("biometrics", "true"));

        // The device keeps its push token in this file of its data directory, and the server
        // record is looked up by it.
        var token = File.ReadAllText(Path.Combine(device.DataDir, "push-token")).Trim();
        var record = memory.Devices[token];
        Assert.Equal("sdk_gphone64_x86_64", record.GetProperty("model").GetString());
        Assert.Equal("1.0.0", record.GetProperty("android").GetProperty("appVersion").GetString());
        Assert.True(record.GetProperty("android").GetProperty("healthChecks").GetProperty("NetworkBasic").GetBoolean());
        Assert.Equal("True", (string?)await device.RequestAsync("data.getAsync", new { key = "Biometrics" }));

        // A new registration token forces an update within the ten minutes.
        await SendAsync(device, "newtoken", "^service: FirebaseComponent stopped");
        var newToken = File.ReadAllText(Path.Combine(device.DataDir, "push-token")).Trim();
        Assert.NotEqual(token, newToken);
        // Both the old and the new token have a record now; Order makes the comparison independent
        // of key order.
        Assert.Equal(new[] { token, newToken }.Order(), memory.Devices.Keys.Order());
    }

    [Fact]
    public async Task RefusedSessionEndsOnce()
    {
        var (app, url) = await DeviceSession.StartServerAsync();
        await using var _ = app;
        await using var device = await StartAsync();
        var from = device.Lines.Count;
        // minutes -5 puts exp five minutes in the past, yet the sign-in still starts the service;
        // the refusal only comes with the resume below.
        await SignInAsync(device, url, DeviceSession.Token(1, 11, minutes: -5));
        await device.WaitAsync("^service: MetricsComponent foreground", from);

        from = device.Lines.Count;
        // Pause and resume are sent back to back; from was counted before both, so all their
        // output counts.
        device.Send("pause");
        device.Send("resume");
        await device.WaitAsync(Event("logout"), from);
        await device.WaitAsync("^service: MetricsComponent stopped", from);
        await device.WaitAsync($@"^notification \d+ \[{Messages}\]: Your session has expired", from);
        Assert.Equal("", (string?)await device.RequestAsync("data.getAsync", new { key = "token" }));
        // These checks run over every line, not only those after from, so the session ends exactly
        // once: one logout event and one expiry notification.
        Assert.Single(device.Lines, line => line.Contains("'logout'"));
        Assert.Single(device.Lines, line => line.Contains($"[{Messages}]"));
    }

    [Fact]
    public async Task LinksLeaveThePageByScheme()
    {
        await using var device = await StartAsync();

        // Each of these schemes leaves the page as a VIEW intent with the address unchanged.
        foreach (var url in new[] { "https://example.org/a?b=1", "http://example.org", "mailto:anna@example.org", "tel:+31201234567", "sms:+31612345678" })
        {
            await SendAsync(device, $"link {url}", $"^activity: android.intent.action.VIEW {Escape(url)}$");
        }

        // No maps app: the maps web address; with one: the geo: URI itself.
        await SendAsync(device, "link geo:52.3791,4.9003?q=Office", "^activity: android.intent.action.VIEW " + Escape("https://maps.google.com/?q=52.3791,4.9003") + "$");
        await SendAsync(device, "link geo:52.3791,120.5", "^page: loaded geo:52.3791,120.5$"); // a longitude of three digits is no geo link
        // Input is read in order, so the device takes this setting before the next link.
        device.Send("set maps on");
        await SendAsync(device, "link geo:52.3584,4.8811", "^activity: android.intent.action.VIEW geo:52.3584,4.8811$");
        // An unsupported scheme stays in the page as a page load, and the next check finds no
        // activity for it in the whole session.
        await SendAsync(device, "link ftp://example.org/f", "^page: loaded ftp://example.org/f$");
        Assert.DoesNotContain(device.Lines, line => line.StartsWith("activity: ") && line.Contains("ftp:"));
    }

    [Fact]
    public async Task DeepLinksPushesAndTapsQueueIntents()
    {
        var dataDir = Directory.CreateTempSubdirectory("device").FullName;
        // A leftover channel is written before start; the next check shows the file then lists
        // exactly the three known channels.
        File.WriteAllText(Path.Combine(dataDir, "channels"), "old-channel\tHigh\tOld\n");
        await using var device = await StartAsync(dataDir);
        Assert.Equal(new[] { Alerts, Messages, SystemChannel }.Order(), File.ReadAllLines(Path.Combine(dataDir, "channels")).Select(line => line.Split('\t')[0]).Order());

        // Metadata that is not Base64 queues nothing; the next link does.
        await SendAsync(device, "open evrilin://app/%%%", Event("focus"));
        // The metadata holds a non-ASCII letter, so the check below also covers its decoding.
        var metadata = Convert.ToBase64String(Encoding.UTF8.GetBytes("""{"incidentId":7,"name":"Zoë"}"""));
        await SendAsync(device, $"open evrilin://app/{metadata}", Event("intent"));
        Assert.Equal("""[{"name":"activate","value":{"incidentId":7,"name":"Zoë"}}]""", Json(await device.RequestAsync("intent.getAsync")));
        // Reading the intents empties the queue: the second call answers [].
        Assert.Equal("[]", Json(await device.RequestAsync("intent.getAsync")));

        // A push with data.message goes to the first channel and starts the alarm sound; the
        // captured id feeds the tap.
        var alert = await SendAsync(device, """push {"data":{"message":"Fire at Office","metadata":"{\"incidentId\":8}"}}""", $@"^notification (\d+) \[{Alerts}\]: Fire at Office$");
        Assert.Contains("media: playing raw/push", device.Lines);
        // The tap resumes the activity, which stops the alarm.
        await SendAsync(device, $"tap {Id(alert)}", "^media: stopped raw/push");
        // The alert intent carries the metadata string parsed into an object.
        Assert.Equal("""[{"name":"alert","value":{"incidentId":8}}]""", Json(await device.RequestAsync("intent.getAsync")));

        // A push with only a notification body goes to the message channel; its tap queues
        // "message" with an empty value.
        var message = await SendAsync(device, """push {"notification":{"body":"Hello team"}}""", $@"^notification (\d+) \[{Messages}\]: Hello team$");
        await SendAsync(device, $"tap {Id(message)}", Event("intent"));
        Assert.Equal("""[{"name":"message","value":{}}]""", Json(await device.RequestAsync("intent.getAsync")));

        // removeAllAsync stops the alarm and cancels what is shown.
        var second = await SendAsync(device, """push {"data":{"message":"Second","metadata":"{}"}}""", $@"^notification (\d+) \[{Alerts}\]: Second$");
        // Counted before removeAllAsync so the stop line must follow the request.
        var from = device.Lines.Count;
        await device.RequestAsync("notification.removeAllAsync");
        await device.WaitAsync("^media: stopped raw/push", from);
        // Tapping the cancelled id finds no notification, so removeAllAsync removed it.
        await SendAsync(device, $"tap {Id(second)}", $"^device: no notification {Id(second)}$");
    }

    [Fact]
    public async Task ForegroundServicesFollowSettingMembershipAndPermissions()
    {
        var (app, url) = await DeviceSession.StartServerAsync();
        await using var _ = app;
        await using var device = await StartAsync();
        // The session is only stored, so nothing starts before the broadcast.
        await SignInAsync(device, url, DeviceSession.Token(1, 11), session: false);

        var from = device.Lines.Count;
        await SendAsync(device, "boot", "^service: MetricsComponent started");
        // The boot broadcast also shows a notification with the fixed id 4 on the system channel.
        await device.WaitAsync($@"^notification 4 \[{SystemChannel}\]: ", from);
        // Raw page messages with ids 1 and 2, below the ids RequestAsync hands out (101 on), so no
        // answer can be mistaken for another.
        await SendAsync(device, """{"id":1,"name":"background.setAsync","value":{"enabled":false}}""", "^service: MetricsComponent stopped");
        await SendAsync(device, """{"id":2,"name":"background.setAsync","value":{"enabled":true}}""", "^service: MetricsComponent started");
        // A plain user is no member: the service stops itself.
        from = device.Lines.Count;
        // Member id 0 in the token marks the plain user.
        await device.RequestAsync("token.setAsync", new { token = DeviceSession.Token(3, 0) });
        await device.WaitAsync("^service: MetricsComponent stopped", from);
        await device.RequestAsync("data.setAsync", new { key = "token", value = DeviceSession.Token(1, 11) });
        // The stored token alone starts nothing; the replaced broadcast starts the service again.
        await SendAsync(device, "replaced", "^service: MetricsComponent started");

        // Background location allowed: the geofence service.
        device.Send("grant android.permission.ACCESS_COARSE_LOCATION");
        device.Send("grant android.permission.ACCESS_FINE_LOCATION");
        await SendAsync(device, "pause", Event("blur"));
        await SendAsync(device, "resume", "^service: GeofenceComponent started");
    }

    [Fact]
    public async Task FirstTickRunsTheDeviceUpdateAndStopsOnALostPermission()
    {
        var (app, url) = await DeviceSession.StartServerAsync();
        await using var _ = app;
        var memory = app.Services.GetRequiredService<ServerMemory>();
        await using var device = await StartAsync();
        // Both location permissions are granted before sign-in, so the sign-in starts the geofence
        // service.
        device.Send("grant android.permission.ACCESS_COARSE_LOCATION");
        device.Send("grant android.permission.ACCESS_FINE_LOCATION");
        var from = device.Lines.Count;
        await SignInAsync(device, url, DeviceSession.Token(1, 11));
        await device.WaitAsync("^service: GeofenceComponent foreground", from);
        // The start command's own check runs on the worker channel after the foreground line and
        // prints nothing; a pause well inside the tick's first 10 s lets it pass before the revoke.
        await Task.Delay(TimeSpan.FromSeconds(2));
        device.Send("revoke android.permission.ACCESS_FINE_LOCATION");
        // Nothing has reached the server yet; the update only goes with the first tick.
        Assert.Empty(memory.Devices);

        // The first tick, 10 s after the start, sends the device, then finds the permission gone.
        await device.WaitAsync("^service: GeofenceComponent stopped", from, 30);
        Assert.Single(memory.Devices);
        // After the geofence stop, the metrics service starts.
        await device.WaitAsync("^service: MetricsComponent started", from);
    }
}
