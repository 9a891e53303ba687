/*
 * Passes when none of the app's notification channels has importance None, meaning no channel is
 * blocked. With no channels, or a null channel list, All over an empty collection yields true. A
 * missing Context or NotificationManager gives false. RequestAsync opens app settings when the
 * check fails and returns false without waiting.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using App.Platform.Android.Features.HealthChecks.Utilities;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class NotificationChannelHealthCheck : IHealthCheck
{
    public NotificationChannelHealthCheck(InstanceProvider instanceProvider)
        => _instanceProvider = instanceProvider;

    public PermissionType PermissionType => PermissionType.NotificationChannel;

    public async Task<PermissionDataModel> CheckAsync()
        => new()
        {
            Type = PermissionType,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = true,
            CanRequest = true
        };
    public Task<bool> IsEnabledAsync()
    {
        var context = _instanceProvider.Get<Context>();
        if (context is null) return Task.FromResult(false);
        var notificationManager = NotificationManager.FromContext(context);
        if (notificationManager is null) return Task.FromResult(false);
        var channels = notificationManager.NotificationChannels ?? [];
        // Example: three channels with one set to None give false; three with Default or higher
        // importance give true.
        var enabled = channels.All(channel => channel.Importance is not NotificationImportance.None);
        return Task.FromResult(enabled);
    }
    public async Task<bool> RequestAsync()
    {
        if (await IsEnabledAsync().ConfigureAwait(false)) return true;
        // The settings call's result is ignored, and the method returns false even after the user
        // is sent to settings.
        RedirectHandler.OpenSettings(_instanceProvider.Get<Context>());
        return false;
    }

    private readonly InstanceProvider _instanceProvider;
}
