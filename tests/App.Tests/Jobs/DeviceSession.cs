using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Server;

namespace App.Tests.Jobs;

/// <summary>
/// Runs the stand-in device (stubs/Device) as its own process, the way a user runs it, types console
/// lines into it and reads the lines it shows. Each session has its own device storage.
/// </summary>
public sealed class DeviceSession : IAsyncDisposable
{
    private static readonly string Root = FindRoot();
    private readonly List<string> _lines = [];
    private readonly Process _process;
    private int _nextId = 100;

    private DeviceSession(Process process) => _process = process;

    public string DataDir { get; private init; } = string.Empty;

    /// <summary>Every line the device has shown so far.</summary>
    public IReadOnlyList<string> Lines
    {
        get { lock (_lines) return [.. _lines]; }
    }

    public static DeviceSession Start(string? audioServerUrl = null, string? dataDir = null, string? microphoneFile = null)
    {
        dataDir ??= Directory.CreateTempSubdirectory("device").FullName;
        var deviceDll = Path.Combine(Root, "stubs", "Device", Path.GetRelativePath(Path.Combine(Root, "tests", "App.Tests"), AppContext.BaseDirectory), "Device.dll");
        var start = new ProcessStartInfo("dotnet", [deviceDll])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
            WorkingDirectory = dataDir,
        };
        start.Environment["DEVICE_DATA"] = dataDir;
        start.Environment["LC_ALL"] = "en_US.UTF-8"; // the device's locale, whatever the machine's
        if (audioServerUrl is not null) start.Environment["AUDIO_SERVER_URL"] = audioServerUrl;
        if (microphoneFile is not null) start.Environment["MICROPHONE_FILE"] = microphoneFile;
        var session = new DeviceSession(Process.Start(start)!) { DataDir = dataDir };
        session._process.OutputDataReceived += (_, e) => session.Add(e.Data);
        session._process.ErrorDataReceived += (_, e) => session.Add(e.Data is null ? null : "stderr: " + e.Data);
        session._process.BeginOutputReadLine();
        session._process.BeginErrorReadLine();
        return session;
    }

    /// <summary>Types one console line.</summary>
    public void Send(string line)
    {
        _process.StandardInput.WriteLine(line);
        _process.StandardInput.Flush();
    }

    /// <summary>Waits for the first shown line, from index <paramref name="from"/> on, that matches the pattern.</summary>
    public async Task<Match> WaitAsync(string pattern, int from = 0, double seconds = 20)
    {
        var regex = new Regex(pattern);
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < deadline)
        {
            var match = Lines.Skip(from).Select(line => regex.Match(line)).FirstOrDefault(m => m.Success);
            if (match is not null) return match;
            await Task.Delay(50);
        }
        throw new TimeoutException($"No line matched /{pattern}/; the device showed:\n{string.Join("\n", Lines)}");
    }

    /// <summary>Posts a page message and returns the JSON answer (null for a JS null, "new Error()" for a failure).</summary>
    public async Task<JsonNode?> RequestAsync(string name, object? value = null, double seconds = 20)
    {
        var id = Interlocked.Increment(ref _nextId);
        var message = new JsonObject { ["id"] = id, ["name"] = name, ["value"] = value is null ? new JsonObject() : JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(value)) };
        Send(message.ToJsonString());
        var match = await WaitAsync($@"^js: oni\.dispatchResponse\({id}, (.*)\)$", 0, seconds);
        var answer = match.Groups[1].Value;
        return answer == "new Error()" ? JsonValue.Create(answer) : JsonNode.Parse(answer);
    }

    public async ValueTask DisposeAsync()
    {
        if (!_process.HasExited)
        {
            Send("quit");
            if (!_process.WaitForExit(5000)) _process.Kill(entireProcessTree: true);
        }
        await _process.WaitForExitAsync();
        _process.Dispose();
    }

    /// <summary>A session token (JWT) for the user and member of stubs/Server/data.json.</summary>
    public static string Token(int userId, int memberId, int minutes = 60)
    {
        var payload = $"{{\"userId\":{userId},\"memberId\":{memberId},\"exp\":{DateTimeOffset.UtcNow.AddMinutes(minutes).ToUnixTimeSeconds()}}}";
        return "eyJhbGciOiJub25lIn0." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".sig";
    }

    /// <summary>The backend and audio server stand-in on a free loopback port, with stubs/Server/data.json.</summary>
    public static async Task<(WebApplication App, string Url)> StartServerAsync()
    {
        var app = ServerApp.Create(["--urls", "http://127.0.0.1:0", "--data", Path.Combine(Root, "stubs", "Server", "data.json")]);
        await app.StartAsync();
        return (app, app.Urls.First());
    }

    private void Add(string? line)
    {
        if (line is null) return;
        lock (_lines) _lines.Add(line);
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "App.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
