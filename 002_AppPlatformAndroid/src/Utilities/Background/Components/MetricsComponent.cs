/*
 * Foreground data-sync service. Every 10 minutes it sends a normal update and then checks whether
 * it should keep running. Ticks, start commands and registration all go through one WorkerChannel,
 * so they never run at the same time. It stops itself when notification permission is missing,
 * when location-always is granted, or when the user is not a member. On destroy it reruns
 * RegisterBackgroundAsync, which may start GeofenceComponent in its place.
 */
using System.Runtime.Versioning;
using Android.App;
using Android.Content;
using Android.Content.PM;
using App.Core.Features.Devices.Services;
using App.Core.Features.Logging.Providers;
using App.Core.Features.Tokens.Extensions;
using App.Core.Features.Tokens.Services;
using App.Core.Resources;
using App.Core.Utilities;
using App.Core.Utilities.Dependencies;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Features.HealthChecks.Utilities;
using App.Platform.Android.Utilities.Background.Components.Abstracts;
using App.Platform.Android.Utilities.Background.Components.Extensions;
using Microsoft.Maui.ApplicationModel;
using Logger = App.Core.Features.Logging.Logger;

namespace App.Platform.Android.Utilities.Background.Components;

[Service(Exported = false, ForegroundServiceType = ForegroundService.TypeDataSync)]
internal sealed class MetricsComponent : BackgroundComponent
{

    /// <summary>
    /// Used as the notification id and the PendingIntent request code of this service's foreground
    /// notification.
    /// </summary>
    private const int ForegroundId = 4;

    private readonly AsyncTicker _ticker;

    private readonly WorkerChannel _workerChannel;

    public MetricsComponent()
    {
        // Ticks every 10 minutes, the first time 10 seconds after the start.
        _ticker = new AsyncTicker(OnTickAsync, TimeSpan.FromMinutes(10), TimeSpan.FromSeconds(10));
        var logger = Dependency.Resolve<LoggerProvider>().For(nameof(MetricsComponent));
        _workerChannel = new WorkerChannel(logger);
    }

    private async Task CheckSelfAsync()
    {

        var hasNotificationPermissions = await Permissions.CheckStatusAsync<PostNotifications>().ConfigureAwait(false) == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
        var hasLocationPermissions = await Permissions.CheckStatusAsync<Permissions.LocationAlways>().ConfigureAwait(false) == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;

        // Mirrors the conditions in RegisterBackgroundAsync: this component belongs only to the
        // case where notifications are granted and location-always is not.
        if (!hasNotificationPermissions || hasLocationPermissions || !await Dependency.Resolve<TokenService>().IsMemberAsync().ConfigureAwait(false))
        {
            StopSelf();
        }

    }

    private async Task OnTickAsync()
    {

        // Enqueue
        await _workerChannel.EnqueueAsync(async () =>
        {

            // Send update
            var updateService = Dependency.Resolve<UpdateService>();
            // The update is sent before the self-check, so even the final tick before stopping
            // still sends it.
            await updateService.RunAsync(UpdateType.Normal).ConfigureAwait(false);
            
            // Check self
            await CheckSelfAsync().ConfigureAwait(false);

        }).ConfigureAwait(false);



    }

    public override void OnCreate()
    {
        
        // Try
        Native.TryInvoke(() =>
        {
            
            // Foreground
            BindForegroundService(ForegroundId, OperatingSystem.IsAndroidVersionAtLeast(29) ? ForegroundService.TypeDataSync : null);
            
            // Register event
            _workerChannel.EnqueueAsync(() =>
            {
                this.RegisterInstance();
                // Wait only covers queuing; RegisterInstance itself runs later on the worker task.
                // The first enqueue also starts the worker.
                return Task.CompletedTask;
            }).Wait();
            
        });
        
    }

    public override void OnDestroy()
    {
        
        // Try
        Native.TryInvoke(() =>
        {
            
            // The ticker is disposed first, so no new tick enqueues work after the channel is
            // cancelled.
            _ticker.Dispose();
            _workerChannel.Dispose();

            // Foreground
            this.RegisterBackgroundAsync(nameof(MetricsComponent), false).Wait();

        });
        
    }

    public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
    {

        // Try
        return Native.TryInvoke(() =>
        {
            
            // Enqueue
            _workerChannel.EnqueueAsync(async () =>
            {
                await CheckSelfAsync().ConfigureAwait(false);
            }).Track();

            // Sticky asks the system to recreate the service after it has been killed.
            return StartCommandResult.Sticky;
            
        });

    }

}
