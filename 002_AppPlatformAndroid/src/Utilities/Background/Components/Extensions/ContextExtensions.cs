/*
 * Chooses which foreground service to start from the current state. It checks the location-always
 * and notification permissions, the stored enabled flag and membership. With both permissions it
 * starts GeofenceComponent. With notification permission only it starts MetricsComponent. In every
 * other case it starts nothing and stops nothing, leaving any running service alone.
 */
using Android.Content;
using App.Core.Features.Tokens.Extensions;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Dependencies;
using App.Platform.Android.Features.Geofences.Components;
using App.Platform.Android.Utilities.Background.Services;

namespace App.Platform.Android.Utilities.Background.Components.Extensions;

internal static class ContextExtensions
{

    public static async Task RegisterBackgroundAsync(this Context? context, string source, bool forceCheck = false)
    {
        if (context == null)
        {
            return;
        }

        var hasLocationPermissions =
            await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.LocationAlways>().ConfigureAwait(false)
            == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;

        var hasNotificationPermissions =
            await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Platform.Android.Features.HealthChecks.Utilities.PostNotifications>().ConfigureAwait(false)
            == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;

        var isEnabled = Dependency.Resolve<BackgroundService>().IsEnabled;
        // A true forceCheck skips the membership lookup entirely and treats the user as a member.
        var isMember = forceCheck || await Dependency.Resolve<TokenService>().IsMemberAsync().ConfigureAwait(false);
        var logger = Dependency.Resolve<Core.Features.Logging.Providers.LoggerProvider>().For("ContextExtensions");

        // The source argument only labels the log line, such as "Start MetricsComponent for
        // BootCompletedReceiver".
        if (isEnabled && isMember)
        {
            if (hasNotificationPermissions && hasLocationPermissions)
            {
                await logger.InfoAsync($"Start {nameof(GeofenceComponent)} for {source}").ConfigureAwait(false);
                context.StartForegroundService(new Intent(context, typeof(GeofenceComponent)));
            }
            else if (hasNotificationPermissions)
            {
                await logger.InfoAsync($"Start {nameof(MetricsComponent)} for {source}").ConfigureAwait(false);
                context.StartForegroundService(new Intent(context, typeof(MetricsComponent)));
            }
        }

    }

}
