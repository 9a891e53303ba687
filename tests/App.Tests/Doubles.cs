using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using App.Core.Features.Data.Interfaces;
using App.Core.Features.Devices.Apis.Models;
using App.Core.Features.Devices.Interfaces;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Features.Logging;
using App.Core.Features.Logging.Interfaces;
using App.Core.Utilities.Background.Interfaces;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Versioning.Interfaces;
using Refit;

namespace App.Tests;

// Small stand-ins for the interfaces only the platform implements.
sealed class Storage : IStorageProvider
{
    /// <summary>
    /// Public so that tests can seed keys before a run and inspect them afterwards; a key that was
    /// never set reads as string.Empty, not null.
    /// </summary>
    public readonly ConcurrentDictionary<string, string> Values = new();
    public string Get(string key) => Values.TryGetValue(key, out var value) ? value : string.Empty;
    public void Set(string key, string value) => Values[key] = value;
}

sealed class Events : IEventService
{
    public readonly List<WebViewEvent> Sent = new();
    public void Send(WebViewEvent @event) => Sent.Add(@event);
}

sealed class Files : IFileSystemProvider, IVersionProvider, IAnalyticsProvider
{
    /// <summary>
    /// Each instance gets its own new temporary directory, so instances never share files.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    public string GetFilePath() => Folder;
    public string GetProductName() => "test";
    public string GetPackageVersion() => "1.0.0";
    public string GetOsVersion() => "9";
    public void TrackEvent(LoggerEvent @event) { }
}

/// <summary>
/// Retry(2) allows two WaitAsync calls, after which CanRetry turns false.
/// </summary>
sealed class Retry(int allowed) : IRetryProvider, IRetryProviderScope
{
    public int Waits;
    /// <summary>
    /// Returns itself, so Waits counts across every scope created rather than restarting per scope.
    /// </summary>
    public IRetryProviderScope CreateScope() => this;
    public bool CanRetry => Waits < allowed;
    public Task WaitAsync() { Waits++; return Task.CompletedTask; }
}

sealed class Stop : IStopProvider
{
    /// <summary>
    /// Status codes of the validated responses, in call order.
    /// </summary>
    public readonly List<HttpStatusCode> Seen = new();
    public Task ValidateResponseAsync(IApiResponse response) { Seen.Add(response.StatusCode!.Value); return Task.CompletedTask; }
}

sealed class Device : IDeviceProvider
{
    public Task<PushDeviceViewModel> GetAsync() => Task.FromResult(new PushDeviceViewModel { Model = "test", RegistrationId = "reg" });
    public string GetManufacturer() => "test";
    public Task<string> GetTokenAsync() => Task.FromResult("reg");
}

sealed class Check(PermissionType type) : IHealthCheck
{
    public PermissionType PermissionType => type;
    /// <summary>
    /// Every check reports as enabled, and every permission request succeeds.
    /// </summary>
    public Task<PermissionDataModel> CheckAsync() => Task.FromResult(new PermissionDataModel { Type = type, IsEnabled = true });
    public Task<bool> IsEnabledAsync() => Task.FromResult(true);
    public Task<bool> RequestAsync() => Task.FromResult(true);
}

/// <summary>
/// A loopback HTTP server: answers each "METHOD /path" through Answer and records it.
/// </summary>
sealed class Server : IDisposable
{
    private readonly HttpListener _listener = new();
    public readonly ConcurrentQueue<string> Requests = new();
    public string? Authorization;
    public Func<string, (int Status, string Body)> Answer = _ => (200, "{}");
    public string Url { get; }

    public Server()
    {
        // Binding to port 0 makes the OS choose a free loopback port; the probe is stopped so
        // HttpListener can take that port under its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        // The accept loop runs on the thread pool, so the constructor returns as soon as the
        // listener is started.
        _ = Task.Run(LoopAsync);
    }

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            // Requests are handled one at a time, each answered fully before the next is accepted.
            var context = await _listener.GetContextAsync();
            // The key holds the method and path without the query, for example "GET
            // /api/v1/Geofences".
            var key = $"{context.Request.HttpMethod} {context.Request.Url!.AbsolutePath}";
            Requests.Enqueue(key);
            // Overwritten on every request, so it holds only the Authorization header of the
            // latest request.
            Authorization = context.Request.Headers["Authorization"];
            var (status, body) = Answer(key);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

static class Jwt
{
    /// <summary>
    /// Base64url-encodes the payload JSON without padding, the form that Base64Url.DecodeFromChars
    /// in BearerToken reads; the first and last parts are fixed, because the server only splits on
    /// dots and never checks the signature.
    /// </summary>
    public static string For(object payload) =>
        $"e30.{Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(payload)).TrimEnd('=').Replace('+', '-').Replace('/', '_')}.sig";
}
