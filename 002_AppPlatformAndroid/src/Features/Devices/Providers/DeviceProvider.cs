/*
 * Gathers device details and the Firebase messaging token into a PushDeviceViewModel. GetAsync
 * reads the build properties, the package version and the health-check state, then calls
 * GetTokenAsync. GetTokenAsync waits at most two seconds for the token. A one-slot semaphore makes
 * token requests run one after another.
 */
using Android.Gms.Extensions;
using Android.OS;
using App.Core.Features.Devices.Apis.Models;
using App.Core.Features.HealthChecks.Services;
using App.Core.Features.Logging.Providers;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Extensions;
using App.Core.Utilities.Versioning.Interfaces;
using Firebase.Messaging;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace App.Platform.Android.Features.Devices.Providers;

internal sealed class DeviceProvider(
    HealthChecksService healthChecksService,
    InstanceProvider instanceProvider,
    LoggerProvider loggerProvider,
    IVersionProvider versionProvider) : Core.Features.Devices.Interfaces.IDeviceProvider
{
    private readonly HealthChecksService _healthChecksService = healthChecksService;
    private readonly InstanceProvider _instanceProvider = instanceProvider;
    private readonly Core.Features.Logging.Logger _logger = loggerProvider.For("DeviceProvider");
    /// <summary>
    /// Allows one token request at a time; later callers wait until the earlier request finishes or
    /// times out.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(initialCount: 1, maxCount: 1);
    private readonly IVersionProvider _versionProvider = versionProvider;

    public async Task<PushDeviceViewModel?> GetAsync()
    {
        // Without a Context no model is built, and the health checks and the token request are
        // skipped.
        if (_instanceProvider.Get<global::Android.Content.Context>() is null)
            return null;
        return new PushDeviceViewModel
        {
            Android = new()
            {
                AppVersion = _versionProvider.GetPackageVersion(),
                BuildFullName = $"{Build.Manufacturer} {Build.Product} ({Build.VERSION.Incremental})",
                BuildManufacturer = Build.Manufacturer ?? string.Empty,
                BuildProduct = Build.Product ?? string.Empty,
                HealthChecks = await _healthChecksService.CheckAllIsEnabledAsync().ConfigureAwait(false),
                SystemVersion = Build.VERSION.Release ?? string.Empty
            },
            Model = Build.Model,
            RegistrationId = await GetTokenAsync().ConfigureAwait(false)
        };
    }

    public string GetManufacturer() => Build.Manufacturer ?? string.Empty;

    public async Task<string?> GetTokenAsync()
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // thread that completes the Firebase task.
            var tcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.String>()
                .ContinueWith(tsk => tcs.TrySetResult(tsk.IsCompletedSuccessfully ? tsk.Result!.ToString() : null))
                .Track();
            // Only this wait is bounded. After a timeout the Firebase task keeps running, and its
            // late result lands in a completion source that nobody awaits.
            return await tcs.Task.WaitAsync(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            await _logger.DebugAsync(nameof(GetTokenAsync), new
            {
                Type = "TokenTimeout"
            });
            return null;
        }
        finally
        {
            // Released in finally, so a timeout or a failure does not block later callers.
            _semaphore.Release();
        }
    }
}
