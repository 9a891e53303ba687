using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Server;

namespace App.Tests.Jobs;

/// <summary>Jobs that the phone's sensors, its user or the page's requests start: position, geofences, SMS codes, biometrics, permissions.</summary>
public sealed class SensorTests
{
    private const string Fine = "android.permission.ACCESS_FINE_LOCATION";
    private const string Coarse = "android.permission.ACCESS_COARSE_LOCATION";
    private const string Microphone = "android.permission.RECORD_AUDIO";
    private const string Settings = "^activity: android.settings.APPLICATION_DETAILS_SETTINGS package:com.example.moonshine$";

    [Fact]
    public async Task CurrentPositionIsTheFixOrNamesWhatIsMissing()
    {
        await using var device = await StartAsync();
        device.Send($"grant {Fine}");
        device.Send($"grant {Coarse}");
        Assert.Equal("locationNull", (string?)(await device.RequestAsync("geolocation.getAsync"))!["status"]);

        device.Send("location 52.0907 5.1214 8");
        var fix = (await device.RequestAsync("geolocation.getAsync"))!;
        Assert.Equal(("success", 52.0907, 5.1214), ((string?)fix["status"], (double)fix["latitude"]!, (double)fix["longitude"]!));

        device.Send("set location off");
        Assert.Equal(5, (int)(await device.RequestAsync("geolocation.getAsync"))!["permissionType"]!); // LocationSystem
        device.Send("set location on");
        device.Send($"revoke {Fine}");
        var denied = (await device.RequestAsync("geolocation.getAsync"))!;
        Assert.Equal(("permissionDenied", 6), ((string?)denied["status"], (int)denied["permissionType"]!)); // LocationBasic
    }

    [Fact]
    public async Task GeofencesReportOnlyChangesUntilTheServerRefusesTheSession()
    {
        var (server, url) = await DeviceSession.StartServerAsync();
        await using var _ = server;
        var patches = server.Services.GetRequiredService<ServerMemory>().Patches;
        string[] Sent() => [.. patches.Select(p => string.Join(",", p.Patches.Select(x => $"{x.Id}:{x.Available}")))];
        await using var device = await StartAsync();
        device.Send($"grant {Fine}");
        device.Send($"grant {Coarse}");
        device.Send("location 52.3791 4.9003 5"); // at the Office when the geofences are added
        await device.RequestAsync("data.setAsync", new { key = "baseUrl", value = url });
        await device.RequestAsync("token.setAsync", new { token = DeviceSession.Token(1, 11) });
        await device.WaitAsync("^service: GeofenceComponent started$");

        // The component fetches and adds the geofences 10 s after it starts: the Office enters at once.
        await WaitForAsync(() => !patches.IsEmpty);
        Assert.Equal(["1:True"], Sent());
        // 500 m north of the Office, 400 m accurate: inside by the location rule, outside as a geofence.
        device.Send("location 52.3836 4.9003 400");
        await WaitForAsync(() => patches.Count == 3);
        device.Send("location 52.3584 4.8811 5"); // the Depot: only the Depot geofence enters; both change by the rule
        await WaitForAsync(() => patches.Count == 5);
        await Task.Delay(500);
        Assert.Equal(["1:False", "1:True,2:False"], Sent()[1..3].Order());
        Assert.Equal(["1:False,2:True", "2:True"], Sent()[3..].Order());
        device.Send("set location off"); // the geofences are dropped with an error event, which the app passes over
        await Task.Delay(1000);
        Assert.DoesNotContain(@"""level"":""error""", (await device.RequestAsync("logger.readAsync", new { max = 50 }))!.ToJsonString());
        device.Send("set location on");

        server.Services.GetRequiredService<ServerData>().Tenants[0].Users.RemoveAll(user => user.MemberId == 11); // the server refuses the session now
        device.Send("location 52.3791 4.9003 5");
        await device.WaitAsync(@"^js: .*dispatchEvent\('logout'");
        await device.WaitAsync("^service: GeofenceComponent stopped$");
        await device.WaitAsync(@"^notification \d+ \[.*\]: Your session has expired");
        Assert.Equal("", (string?)await device.RequestAsync("data.getAsync", new { key = "token" }));
        var mark = device.Lines.Count;
        device.Send("location 52.3584 4.8811 5");
        await Task.Delay(2000);
        Assert.DoesNotContain(device.Lines.Skip(mark), line => line.StartsWith("service: GeofenceComponent")); // nothing is registered
    }

    [Fact]
    public async Task SmsCodeAnswersEveryWaitingRequestAndTheHashNamesTheApp()
    {
        await using var device = await StartAsync();
        Post(device, 1, "sms.retrieveCodeAsync");
        Post(device, 2, "sms.retrieveCodeAsync");
        await device.RequestAsync("data.getAsync", new { key = "x" }); // the bridge has run both requests
        device.Send("sms Your parcel 12345 is on its way");
        Post(device, 3, "sms.retrieveCodeAsync"); // the retriever stops after one SMS: this starts it again
        await device.RequestAsync("data.getAsync", new { key = "x" });
        device.Send("sms Your code is 123456");
        foreach (var id in new[] { 1, 2, 3 })
        {
            Assert.Equal("\"123456\"", await AnswerAsync(device, id));
        }
        Assert.DoesNotContain(device.Lines, line => line.StartsWith("device:"));

        var app = Path.Combine(Path.GetDirectoryName(typeof(SensorTests).Assembly.Location)!.Replace(Path.Combine("tests", "App.Tests"), Path.Combine("stubs", "Device")), "App.Platform.Android.dll");
        var certificate = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(app)));
        var hash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("com.example.moonshine " + certificate))[..9])[..11];
        Assert.Equal(hash, (string?)await device.RequestAsync("sms.getHashKeyAsync"));
    }

    [Fact]
    public async Task BiometricsPromptFallsBackToTheDeviceCredential()
    {
        await using var device = await StartAsync();
        const string biometric = "^prompt: Authentication - Confirm it is you with your fingerprint or face.$";
        const string credential = "^prompt: Authentication - Confirm it is you with your PIN, pattern or password.$";
        // (answers to the prompts in order, the prompts shown, the result: 0 canceled, 1 unsupported, 2 success)
        (string[] Answers, string[] Prompts, int Result)[] cases =
        [
            (["pass"], [biometric], 2),
            (["fail", "pass"], [biometric, biometric], 2), // an unrecognised try leaves the prompt open
            (["cancel", "pass"], [biometric, credential], 2),
            (["cancel", "cancel"], [biometric, credential], 0),
        ];
        var id = 10;
        foreach (var (answers, prompts, result) in cases)
        {
            Assert.Equal(result.ToString(), await AnswerPromptsAsync(device, ++id, answers, prompts));
        }

        device.Send("set biometrics off");
        Assert.Equal("2", await AnswerPromptsAsync(device, ++id, ["pass"], [credential]));
        device.Send("set screenlock off");
        var mark = device.Lines.Count;
        Assert.Equal(1, (int)(await device.RequestAsync("biometrics.requestAsync"))!);
        Assert.DoesNotContain(device.Lines.Skip(mark), line => line.StartsWith("prompt:"));
    }

    [Fact]
    public async Task PermissionRequestsAskTheDeviceOrOpenWhereTheUserCanChangeIt()
    {
        var (server, url) = await DeviceSession.StartServerAsync();
        await using var _ = server;
        var data = Directory.CreateTempSubdirectory("device").FullName;
        File.WriteAllText(Path.Combine(data, "channels"), "c25d0fae-f0a4-4d32-92d2-a789bff7efd5\tNone\tSystem\n"); // the user blocked a channel
        await using var device = await StartAsync(data);
        await device.RequestAsync("data.setAsync", new { key = "baseUrl", value = url });
        await device.RequestAsync("token.setAsync", new { token = DeviceSession.Token(1, 11) }); // a member: every check applies

        // Off: 3 battery, 6 location permission, 7 microphone, 9 channels; the rest on.
        Assert.Equal("0,1,5,8,14,15,16", await EnabledAsync(device));
        await RequestAsync(device, 7, "^permission: android.permission.RECORD_AUDIO requested$", false);
        await RequestAsync(device, 7, Settings, false); // denied once: only the settings can change it now
        await RequestAsync(device, 6, Settings, false);
        await RequestAsync(device, 3, Settings, false);
        await RequestAsync(device, 9, Settings, false);
        await RequestAsync(device, 15, "^activity: android.intent.action.VIEW https://play.google.com/store/apps/details", true);

        foreach (var line in new[] { "set network off", "set datasaver on", "set location off", "set notifications off", "set battery-exempt on", $"grant {Microphone}" })
        {
            device.Send(line);
        }
        Assert.Equal("3,7,14,15,16", await EnabledAsync(device));
        await RequestAsync(device, 0, "^activity: android.settings.panel.action.INTERNET_CONNECTIVITY$", false);
        await RequestAsync(device, 1, Settings, false);
        await RequestAsync(device, 5, "^activity: com.google.android.gms.location.settings.CHECK_SETTINGS$", false);
        await RequestAsync(device, 8, Settings, false);
        await RequestAsync(device, 7, null, true);
    }

    private static async Task<DeviceSession> StartAsync(string? dataDir = null)
    {
        var device = DeviceSession.Start(dataDir: dataDir);
        await device.WaitAsync("^page: loaded file:///android_asset/index.html");
        return device;
    }

    /// <summary>The permission types that checkAllAsync reports enabled, in order.</summary>
    private static async Task<string> EnabledAsync(DeviceSession device) =>
        string.Join(",", (await device.RequestAsync("healthCheck.checkAllAsync"))!.AsArray()
            .Where(check => (bool)check!["isEnabled"]!).Select(check => (int)check!["type"]!).Order());

    /// <summary>Requests the permission type; the device shows the line (none when null) and the answer is as given.</summary>
    private static async Task RequestAsync(DeviceSession device, int type, string? shows, bool answer)
    {
        var mark = device.Lines.Count;
        Assert.Equal(answer, (bool)(await device.RequestAsync("healthCheck.requestAsync", new { permissionType = type }))!);
        var shown = device.Lines.Skip(mark).Where(line => line.StartsWith("activity:") || line.StartsWith("permission:")).ToList();
        Assert.True(shows is null ? shown.Count == 0 : shown.Count == 1 && System.Text.RegularExpressions.Regex.IsMatch(shown[0], shows), $"type {type}: {string.Join(" | ", shown)}");
    }

    /// <summary>
    /// Requests biometrics, waits for each prompt and gives it its answer; no other prompt shows.
    /// Returns the request's answer. The lines are counted before the request, as the first prompt
    /// may show at once.
    /// </summary>
    private static async Task<string> AnswerPromptsAsync(DeviceSession device, int id, string[] answers, string[] prompts)
    {
        var start = device.Lines.Count;
        Post(device, id, "biometrics.requestAsync");
        var from = start;
        foreach (var (answer, prompt) in answers.Zip(prompts))
        {
            await device.WaitAsync(prompt, from);
            from = device.Lines.Count;
            device.Send($"auth {answer}");
        }
        var result = await AnswerAsync(device, id);
        Assert.Equal(prompts.Length, device.Lines.Skip(start).Count(line => line.StartsWith("prompt:")));
        return result;
    }

    private static void Post(DeviceSession device, int id, string name) =>
        device.Send(new JsonObject { ["id"] = id, ["name"] = name, ["value"] = new JsonObject() }.ToJsonString());

    private static async Task<string> AnswerAsync(DeviceSession device, int id) =>
        (await device.WaitAsync($@"^js: oni\.dispatchResponse\({id}, (.*)\)$")).Groups[1].Value;

    private static async Task WaitForAsync(Func<bool> done)
    {
        for (var i = 0; !done(); i++)
        {
            Assert.True(i < 100, "not done after 20 s");
            await Task.Delay(200);
        }
    }
}
