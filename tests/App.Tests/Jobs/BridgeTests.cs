/*
 * Each test starts a device session, waits for the page to load, sends bridge requests by job name
 * with an argument object, and checks the JSON answers. Some tests also start the stub backend and
 * point the app at it by storing its address under baseUrl. Other tests use the session's output
 * lines instead, waiting for a line that matches a regex, starting from a given line index so that
 * earlier lines do not match.
 */
using System.Text;
using System.Text.Json.Nodes;

namespace App.Tests.Jobs;

/// <summary>
/// Page-bridge jobs: a page message in, its answer out, through the device. The jobs that the phone,
/// sensor and push-to-talk tests already take through the device (sms, biometrics, geolocation, intents,
/// notifications, permission requests, push-to-talk) are not repeated here.
/// </summary>
public sealed class BridgeTests
{
    private static async Task<DeviceSession> StartAsync()
    {
        var device = DeviceSession.Start();
        // Waiting for this log line keeps requests from being sent before the page is up.
        await device.WaitAsync("^page: loaded file:///android_asset/index.html");
        return device;
    }

    /// <summary>
    /// A regex for the script line that dispatches the named event, with the parenthesis and dot
    /// escaped so they match literally.
    /// </summary>
    private static string Event(string name) => $@"^js: \(typeof oni !== 'undefined' && oni\.dispatchEvent\('{name}'";

    [Fact]
    public async Task DataIsStoredAndReadBack()
    {
        await using var device = await StartAsync();
        await device.RequestAsync("data.setAsync", new { key = "baseUrl", value = "http://127.0.0.1:9" });
        // Reading back the value that was just set shows the data store keeps it between requests.
        Assert.Equal("http://127.0.0.1:9", (string?)await device.RequestAsync("data.getAsync", new { key = "baseUrl" }));
    }

    [Fact]
    public async Task SessionDecidesTheHeadersAndWhichHealthChecksApply()
    {
        var (server, url) = await DeviceSession.StartServerAsync();
        // Disposing the stub server at the end of the test shuts it down, even when an assertion
        // fails.
        await using var _ = server;
        await using var device = await StartAsync();
        await device.RequestAsync("data.setAsync", new { key = "baseUrl", value = url });

        // The check types are sorted and joined, so the comparison does not depend on the order in
        // which the app answers them.
        async Task<string> ChecksAsync() => string.Join(",", (await device.RequestAsync("healthCheck.checkAllAsync"))!.AsArray().Select(check => (int)check!["type"]!).Order());
        async Task<string> HeadersAsync() => (string)(await device.RequestAsync("logger.getHeadersAsync"))!;

        // No session: network, app versions and background only.
        Assert.Equal("0,1,14,15,16", await ChecksAsync());
        // Before any token is set, both ids in the headers are 0.
        Assert.EndsWith("User / Member: 0 / 0", await HeadersAsync());
        // A plain user of a tenant with IncidentLocation: location too.
        await device.RequestAsync("token.setAsync", new { token = DeviceSession.Token(3, 0) });
        Assert.Equal("0,1,5,6,14,15,16", await ChecksAsync());
        // A member of a tenant with geofences and push-to-talk groups: every registered check.
        Assert.Null(await device.RequestAsync("token.setAsync", new { token = DeviceSession.Token(1, 11) }));
        Assert.Equal("0,1,3,5,6,7,8,9,14,15,16", await ChecksAsync());
        // After a member token is set, the headers name the server address as Environment, along
        // with the user and member ids from the token.
        Assert.Equal($"Product name: sdk_gphone64_x86_64\nOS: Android 9\nEnvironment: {url}\nUser / Member: 1 / 11", await HeadersAsync());

        var token = (string?)await device.RequestAsync("devices.getTokenAsync");
        // The push token the bridge answers with must equal the trimmed contents of the push-token
        // file in the device's data directory.
        Assert.Equal(File.ReadAllText(Path.Combine(device.DataDir, "push-token")).Trim(), token);
    }

    [Fact]
    public async Task LogEventsAreWrittenAndReadNewestFirst()
    {
        await using var device = await StartAsync();
        foreach (var (name, level) in new[] { ("Page.First", "debug"), ("Page.Second", "warning") })
        {
            Assert.Null(await device.RequestAsync("logger.writeAsync", new { fullName = name, level, properties = new { step = name } }));
        }
        // Only Page.* entries are kept, so entries the app logs by itself do not affect the
        // comparison.
        var read = (await device.RequestAsync("logger.readAsync", new { max = 50 }))!.AsArray()
            .Where(e => ((string)e!["fullName"]!).StartsWith("Page.")).ToList();
        // The entry written second comes first in the answer.
        Assert.Equal(["Page.Second warning Page.Second", "Page.First debug Page.First"],
            read.Select(e => $"{e!["fullName"]} {e["level"]} {e["properties"]!["step"]}"));
        // With max set to 1, only one entry is returned.
        Assert.Single((await device.RequestAsync("logger.readAsync", new { max = 1 }))!.AsArray());
    }

    [Fact]
    public async Task DocumentIsReadFromTheAppsAssets()
    {
        await using var device = await StartAsync();
        // Finds the stub device's Assets by swapping tests/App.Tests for stubs/Device in the test
        // output path, for example …/tests/App.Tests/bin/… becomes …/stubs/Device/bin/….
        var assets = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "App.Tests"), Path.Combine("stubs", "Device")), "Assets");
        Assert.Equal(File.ReadAllText(Path.Combine(assets, "index.html")), (string?)await device.RequestAsync("healthCheck.documentAsync", new { src = "index.html" }));
        // For a document that does not exist, the answer is the text "new Error()" rather than a
        // failure.
        Assert.Equal("new Error()", (string?)await device.RequestAsync("healthCheck.documentAsync", new { src = "help/missing.html" }));
    }

    [Fact]
    public async Task DeviceValuesAndTheSignInAreAnswered()
    {
        await using var device = await StartAsync();
        Assert.Equal("Google", (string?)await device.RequestAsync("healthCheck.getManufacturerAsync"));
        Assert.Equal("en", (string?)await device.RequestAsync("language.getAsync"));

        // The ID token of the interactive sign-in, for the scope the app asks.
        var idToken = ((string?)await device.RequestAsync("azure.getAsync"))!.Split('.');
        // Turns the base64url payload into standard base64 and pads it to a multiple of four, so a
        // 10-character part becomes 12 characters with two '=' signs.
        var payload = JsonNode.Parse(Convert.FromBase64String(idToken[1].Replace('-', '+').Replace('_', '/').PadRight((idToken[1].Length + 3) / 4 * 4, '=')))!;
        Assert.Equal("User.Read", (string?)payload["scp"]);
    }

    [Fact]
    public async Task SplashStaysUntilThePageHidesItAndMinimizingPausesTheApp()
    {
        await using var device = await StartAsync();
        await device.RequestAsync("data.getAsync", new { key = "x" });
        // Waiting 500 ms allows several draw retries, any of which would have drawn the first
        // frame if the splash were not holding it back.
        await Task.Delay(500); // a cancelled draw is retried every 100 ms
        Assert.DoesNotContain("screen: first frame drawn", device.Lines);

        Assert.Null(await device.RequestAsync("shell.hideSplashScreenAsync"));
        await device.WaitAsync("^screen: first frame drawn$");

        // Counting lines first makes the blur wait match only lines written after the minimize
        // request.
        var from = device.Lines.Count;
        Assert.Null(await device.RequestAsync("shell.minimizeAppAsync"));
        await device.WaitAsync(Event("blur"), from);
    }

    [Fact]
    public async Task BackgroundSettingIsReadBack()
    {
        await using var device = await StartAsync();
        // Background starts out enabled; the loop sets it off and then back on, checking each
        // change is read back, so the test ends with the original value.
        Assert.True((bool)(await device.RequestAsync("background.getAsync"))!);
        foreach (var enabled in new[] { false, true })
        {
            Assert.Null(await device.RequestAsync("background.setAsync", new { enabled }));
            Assert.Equal(enabled, (bool)(await device.RequestAsync("background.getAsync"))!);
        }
    }
}
