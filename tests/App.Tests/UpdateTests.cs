/*
 * Runs UpdateService end to end against a local Server. The tests check what it requests, which
 * outcome it reports to Stop, how many waits it asks of Retry and what it logs. Create builds the
 * service over fresh storage, files and a token with the given claims, and returns the pieces the
 * tests assert on. Each test runs an update through RunAsync, and most then read the
 * UpdateService.Finished log event.
 */
using System.Net;
using App.Core.Features.Biometrics.Services;
using App.Core.Features.Devices.Services;
using App.Core.Features.Logging;
using App.Core.Features.Logging.Extensions;
using App.Core.Features.Logging.Providers;
using App.Core.Features.Logging.Services;
using App.Core.Features.Tenant.Services;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Apis.Providers;
using App.Core.Utilities.Queueing.Services;

namespace App.Tests;

public sealed class UpdateTests
{
    private const string Settings = "GET /api/v1/Tenants/Settings";
    private const string Devices = "PUT /api/v1/Devices";

    /// <summary>
    /// allowed sets how many retries Retry permits. When the server keeps failing, the tests expect
    /// Waits to equal it.
    /// </summary>
    private static (UpdateService Service, LoggerService Log, Stop Stop, Retry Retry, Storage Storage) Create(string baseUrl, object claims, int allowed)
    {
        var storage = new Storage();
        storage.Set("baseUrl", baseUrl);
        storage.Set("token", Jwt.For(claims));
        var files = new Files();
        var log = new LoggerService(files);
        var http = new HttpProvider(storage);
        var (stop, retry) = (new Stop(), new Retry(allowed));
        var service = new UpdateService(new BiometricsService(new Events(), storage), new Device(), http,
            new LoggerProvider(files, log, files), new QueueService(), retry, stop, new TenantService(http), new TokenService(http, storage));
        return (service, log, stop, retry, storage);
    }

    // A job that throws stops the queue: fail instead of waiting for ever.
    private static Task RunAsync(UpdateService service, UpdateType type) => service.RunAsync(type).WaitAsync(TimeSpan.FromSeconds(30));

    /// <summary>
    /// ReadReverseAsync returns newest first, so First picks the latest Finished event among the
    /// ten newest, and throws if there is none.
    /// </summary>
    private static async Task<LoggerEvent> FinishedAsync(LoggerService log) =>
        (await log.AccessAsync(a => a.ReadReverseAsync(10))).First(e => e.FullName == "UpdateService.Finished");

    [Fact]
    public async Task SendsTheDeviceOnceAndAppliesThePolicy()
    {
        using var server = new Server { Answer = key => (200, key == Settings ? """{"app":{"forceBiometrics":true},"modules":[]}""" : "") };
        var (service, log, stop, retry, storage) = Create(server.Url, new { userId = 1, memberId = 2 }, 3);

        await RunAsync(service, UpdateType.Normal);
        // Unchanged and not forced within ten minutes: skipped.
        await RunAsync(service, UpdateType.Normal);

        // Two runs but one settings request and one device request in total. Order makes the check
        // independent of which was sent first.
        Assert.Equal([Settings, Devices], server.Requests.Order());
        // The request must carry the stored token under the Bearer scheme.
        Assert.Equal("Bearer " + storage.Get("token"), server.Authorization);
        Assert.Equal("OK", (await FinishedAsync(log)).Properties["StatusCode"]);
        Assert.Equal("True", storage.Get("Biometrics"));
        Assert.Equal(0, retry.Waits);
        // Stop saw exactly one outcome, OK, from the run that did the work.
        Assert.Equal([HttpStatusCode.OK], stop.Seen);
    }

    [Fact]
    public async Task NoAnswerIsStatusZeroAndLoggedAsNoConnect()
    {
        // Nothing answers on port 1 of the loopback address here, so no HTTP status arrives. That
        // must be reported as status 0 and logged as NoConnect.
        var (service, log, stop, _, _) = Create("http://127.0.0.1:1", new { userId = 1, memberId = 2 }, 0);

        await RunAsync(service, UpdateType.Forced);

        Assert.Equal([(HttpStatusCode)0], stop.Seen);
        Assert.Equal("NoConnect", (await FinishedAsync(log)).Properties["StatusCode"]);
    }

    [Theory]
    [InlineData(401)]
    [InlineData(403)]
    public async Task RefusedSessionIsUnauthorizedAndNotRetried(int status)
    {
        using var server = new Server { Answer = _ => (status, "") };
        var (service, _, stop, retry, _) = Create(server.Url, new { userId = 1, memberId = 2 }, 5);

        await RunAsync(service, UpdateType.Forced);

        // Both 401 and 403 must be reported as Unauthorized with no retry wait, while the device
        // request is still sent once.
        Assert.Equal([HttpStatusCode.Unauthorized], stop.Seen);
        Assert.Equal(0, retry.Waits);
        Assert.Equal([Settings, Devices], server.Requests.Order());
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(3, 3)]
    public async Task RetriesWhileTheScopeAllows(int allowed, int requests)
    {
        using var server = new Server { Answer = _ => (500, "") };
        // A plain user sends no device: only the settings are asked.
        var (service, log, _, retry, _) = Create(server.Url, new { userId = 1 }, allowed);

        await RunAsync(service, UpdateType.Forced);

        // Allowing 0 retries gives one settings request and 0 waits, and allowing 3 gives three
        // requests and 3 waits. Both runs end with a warn-level Finished event.
        Assert.Equal(Enumerable.Repeat(Settings, requests), server.Requests);
        Assert.Equal(allowed, retry.Waits);
        Assert.Equal("warn", (await FinishedAsync(log)).Level);
    }
}
