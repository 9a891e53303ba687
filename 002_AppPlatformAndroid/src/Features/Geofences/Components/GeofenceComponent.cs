/*
 * Runs as an Android foreground location service that keeps geofence tracking alive. Every unit of
 * work (incoming intents, the periodic tick, self-checks and registration) is enqueued on one
 * WorkerChannel. The ticker calls OnTickAsync, which advances the geofence feature, runs a normal
 * update and then re-checks the service's preconditions. If notification or background-location
 * permission is missing, or the user is not a member, the service stops the geofence feature and
 * then stops itself.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using App.Core.Features.Devices.Services;
using App.Core.Features.Logging.Providers;
using App.Core.Features.Tokens.Extensions;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities;
using App.Core.Utilities.Dependencies;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Features.HealthChecks.Utilities;
using App.Platform.Android.Utilities.Background;
using App.Platform.Android.Utilities.Background.Components.Abstracts;
using App.Platform.Android.Utilities.Background.Components.Extensions;
using Microsoft.Maui.ApplicationModel;

namespace App.Platform.Android.Features.Geofences.Components;

[Service(Exported = false, ForegroundServiceType = ForegroundService.TypeLocation)]
internal sealed class GeofenceComponent : BackgroundComponent
{
    private readonly AsyncTicker _ticker;
    private readonly WorkerChannel _workerChannel;
    /// <summary>
    /// 0 until the service decides to stop. The compare-exchange in CheckSelfAsync sets it to 1, so
    /// the stop path runs at most once even when several checks fail.
    /// </summary>
    private int _exitState;

    public GeofenceComponent()
    {
        _ticker = new AsyncTicker(OnTickAsync, TimeSpan.FromMinutes(10), TimeSpan.FromSeconds(10));

        var logger = Dependency.Resolve<LoggerProvider>().For(nameof(GeofenceComponent));

        _workerChannel = new WorkerChannel(logger);
    }

    private static async Task CheckIntentAsync(Intent? intent)
    {
        if (intent is null)
        {
            return;
        }

        await Dependency.Resolve<GeofenceFeature>().IntentAsync(intent).ConfigureAwait(false);
    }

    private async Task CheckSelfAsync()
    {
        var hasNotificationPermissions = await Permissions.CheckStatusAsync<PostNotifications>().ConfigureAwait(false) == PermissionStatus.Granted;
        var hasLocationPermissions = await Permissions.CheckStatusAsync<Permissions.LocationAlways>().ConfigureAwait(false) == PermissionStatus.Granted;
        var isMember = await Dependency.Resolve<TokenService>().IsMemberAsync().ConfigureAwait(false);

        if (!hasNotificationPermissions || !hasLocationPermissions || !isMember)
        {
            // Only the first failing check gets past this point. Later ones see 1 and return
            // without calling StopAsync again.
            if (Interlocked.CompareExchange(ref _exitState, 1, 0) == 1)
            {
                return;
            }

            await Dependency.Resolve<GeofenceFeature>().StopAsync().ConfigureAwait(false);
            StopSelf();
        }
    }

    private async Task OnTickAsync()
    {
        await _workerChannel.EnqueueAsync(async () =>
        {
            await Dependency.Resolve<GeofenceFeature>().TickAsync().ConfigureAwait(false);
            await Dependency.Resolve<UpdateService>().RunAsync(UpdateType.Normal).ConfigureAwait(false);
            await CheckSelfAsync().ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    public override void OnCreate() => Native.TryInvoke(() =>
    {
        // Location is passed as the foreground service type only on API 29 and later; older
        // versions get null.
        BindForegroundService(Constants.ForegroundGeofences, OperatingSystem.IsAndroidVersionAtLeast(29) ? ForegroundService.TypeLocation : null);
        // Waits until the worker has registered this instance, so OnCreate returns only after
        // registration is done.
        _workerChannel.EnqueueAsync(() =>
        {
            this.RegisterInstance();

            return Task.CompletedTask;
        }).Wait();
    });

    public override void OnDestroy() => Native.TryInvoke(() =>
    {
        // The ticker is disposed first so no new tick can enqueue work while the channel is being
        // disposed.
        _ticker.Dispose();
        _workerChannel.Dispose();
        this.RegisterBackgroundAsync(nameof(GeofenceComponent), false).Wait();
    });

    public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId) => Native.TryInvoke(() =>
    {
        // The intent is handled before OnStartCommand returns, because of Wait. The self-check
        // after it is queued and tracked without blocking.
        _workerChannel.EnqueueAsync(async () => await CheckIntentAsync(intent).ConfigureAwait(false)).Wait();
        _workerChannel.EnqueueAsync(async () => await CheckSelfAsync().ConfigureAwait(false)).Track();

        // Sticky makes Android recreate the service after it is killed and call OnStartCommand
        // again with a null intent, which CheckIntentAsync ignores.
        return StartCommandResult.Sticky;
    });
}
