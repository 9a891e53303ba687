/*
 * Pushes the device's registration and metrics to the server and refreshes tenant settings, at
 * most once per ten minutes unless something forces it. RunAsync checks for a token and a
 * registered device, compares the device JSON with the last snapshot under a lock, and lets
 * TryScheduleTick decide whether to queue TickAsync. TickAsync sends the device update (for
 * members only) while it fetches tenant settings, and retries while either request is rejected. It
 * then passes the settings to biometrics and the final response to the stop provider and the log.
 * _nextTime and _previousJson persist across calls and are guarded by _syncRoot.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using App.Core.Features.Biometrics.Services;
using App.Core.Features.Devices.Apis;
using App.Core.Features.Devices.Apis.Models;
using App.Core.Features.Devices.Interfaces;
using App.Core.Features.Logging.Providers;
using App.Core.Features.Tenant.Apis.Models;
using App.Core.Features.Tenant.Services;
using App.Core.Features.Tokens.Extensions;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Apis.Extensions;
using App.Core.Utilities.Apis.Providers;
using App.Core.Utilities.Background.Interfaces;
using App.Core.Utilities.Extensions;
using App.Core.Utilities.Queueing.Services;
using Refit;

namespace App.Core.Features.Devices.Services;

public sealed class UpdateService
{
    private readonly BiometricsService _biometricsService;
    private readonly IDeviceApi _deviceApi;
    private readonly IDeviceProvider _deviceProvider;
    private readonly Logging.Logger _logger;
    private readonly QueueService _queueService;
    private readonly IRetryProvider _retryProvider;
    private readonly IStopProvider _stopProvider;
    private readonly object _syncRoot;
    private readonly TenantService _tenantService;
    private readonly TokenService _tokenService;
    /// <summary>
    /// MinValue makes the first call always due.
    /// </summary>
    private DateTimeOffset _nextTime = DateTimeOffset.MinValue;
    /// <summary>
    /// Device JSON from the previous RunAsync call; it is null at first, so the first call counts
    /// as changed.
    /// </summary>
    private string _previousJson;

    public UpdateService(
        BiometricsService biometricsService,
        IDeviceProvider deviceProvider,
        HttpProvider httpProvider,
        LoggerProvider loggerProvider,
        QueueService queueService,
        IRetryProvider retryProvider,
        IStopProvider stopProvider,
        TenantService tenantService,
        TokenService tokenService)
    {
        _biometricsService = biometricsService;
        _deviceApi = httpProvider.For<IDeviceApi>();
        _deviceProvider = deviceProvider;
        _logger = loggerProvider.For(nameof(UpdateService));
        _queueService = queueService;
        _retryProvider = retryProvider;
        _stopProvider = stopProvider;
        _syncRoot = new object();
        _tenantService = tenantService;
        _tokenService = tokenService;
    }

    public async Task RunAsync(UpdateType type)
    {
        // A missing or empty token ends the run before the device is loaded.
        if (string.IsNullOrEmpty(await _tokenService.GetAsync().ConfigureAwait(false)))
        {
            await _logger.InfoAsync("Skipping").ConfigureAwait(false);
            return;
        }

        var device = await _deviceProvider.GetAsync().ConfigureAwait(false);

        if (device is null || string.IsNullOrEmpty(device.RegistrationId))
        {
            await _logger.InfoAsync("Skipping").ConfigureAwait(false);
            return;
        }

        Task tickTask;

        // The lock makes the compare-and-store of _previousJson and the _nextTime check atomic
        // across concurrent runs; await is not allowed inside a lock, so only the task is captured
        // here.
        lock (_syncRoot)
        {
            // Serialised before Monitor is assigned, so the signal flag set below does not take
            // part in change detection.
            var json = device.ToJson();
            var changed = json != _previousJson;
            var isSignal = type is UpdateType.Signal;
            // Unchanged JSON with any other update type gives false and leaves the decision to the
            // ten-minute timer; changed JSON, Signal or Forced sends at once.
            var forceUpdate = changed || isSignal || type is UpdateType.Forced;

            device.Monitor = new MonitorDeviceViewModel { IsSignal = isSignal };
            tickTask = TryScheduleTick(forceUpdate, device);
            // Stored even when no tick is scheduled, so a change forces only one send.
            _previousJson = json;
        }

        await tickTask.ConfigureAwait(false);
    }

    /// <summary>
    /// Logs the outcome: status 0 as "NoConnect", 200 as info, and anything else as a warning
    /// carrying an HttpRequestException whose message is the status name.
    /// </summary>
    private async Task HandleResponse(IApiResponse response)
    {
        switch (response.StatusCode)
        {
            case 0:
                await _logger.InfoAsync("Finished", new { StatusCode = "NoConnect" })
                    .ConfigureAwait(false);
                break;
            case HttpStatusCode.OK:
                await _logger.InfoAsync("Finished", new { response.StatusCode }).ConfigureAwait(false);
                break;
            default:
                var exception = new HttpRequestException(response.StatusCode.ToString());

                await _logger.WarnAsync("Finished", exception).ConfigureAwait(false);
                break;
        }
    }

    private async Task TickAsync(PushDeviceViewModel request)
    {
        await _logger.InfoAsync("Starting").ConfigureAwait(false);

        // One retry scope per tick; its CanRetry and WaitAsync pace the loop below.
        var retryScope = _retryProvider.CreateScope();
        IApiResponse<TenantSettingsViewModel> tenantSettings;
        IApiResponse response;

        do
        {
            // Only members push the device record; for anyone else deviceTask stays null and only
            // the tenant settings count.
            var deviceTask = await _tokenService.IsMemberAsync()
                ? _deviceApi.PutAsync(request).OrDefault()
                : null;
            // Started before the device task is awaited, so both requests are in flight together.
            var tenantSettingsTask = _tenantService.SettingsAsync();

            var device = deviceTask is not null ? await deviceTask.ConfigureAwait(false) : null;

            tenantSettings = await tenantSettingsTask.ConfigureAwait(false);
            // The device response wins when present; otherwise the tenant settings response
            // decides the outcome.
            response = device ?? tenantSettings;

            // A 403 is rewritten as a 401 so that it takes the same stop-and-return path below.
            if (response.StatusCode is HttpStatusCode.Forbidden)
            {
                // Refit takes a response only together with the request it answers.
                var httpResponseMessage = new HttpResponseMessage(HttpStatusCode.Unauthorized) { RequestMessage = response.RequestMessage };
                var refitSettings = new RefitSettings();

                response = new ApiResponse<PushDeviceViewModel>(httpResponseMessage, null, refitSettings);
            }

            // Unauthorized ends the tick at once, with no retry and no biometrics update.
            if (response.StatusCode is HttpStatusCode.Unauthorized)
            {
                await _stopProvider.ValidateResponseAsync(response);
                await HandleResponse(response);

                return;
            }

            // Rejected when either request returned something other than 200; a null device
            // response, as for a non-member, never counts.
            var rejected = device is not null and not
            {
                StatusCode: HttpStatusCode.OK
            };

            rejected |= tenantSettings is not null and not
            {
                StatusCode: HttpStatusCode.OK
            };

            // Leaves on full success or when retries run out; in the second case the last rejected
            // responses are still processed below.
            if (!rejected || !retryScope.CanRetry)
            {
                break;
            }

            await _logger.InfoAsync("Rejected", new { response.StatusCode }).ConfigureAwait(false);
            await retryScope.WaitAsync().ConfigureAwait(false);
        } while (retryScope.CanRetry);

        _biometricsService.UpdateWith(tenantSettings.Content);
        await _stopProvider.ValidateResponseAsync(response);
        await HandleResponse(response);
    }

    /// <summary>
    /// Runs under _syncRoot. Example: a tick queued at time t sets _nextTime to t+10 min, so an
    /// unforced call at t+5 returns a completed task and one at t+11 queues a new tick; a forced
    /// call always queues and restarts the window.
    /// </summary>
    private Task TryScheduleTick(bool forceUpdate, PushDeviceViewModel request)
    {
        if (!forceUpdate && _nextTime >= DateTimeOffset.Now)
        {
            return Task.CompletedTask;
        }

        _nextTime = DateTimeOffset.Now.AddMinutes(10);

        return _queueService.RunAsync(() => TickAsync(request));
    }
}
