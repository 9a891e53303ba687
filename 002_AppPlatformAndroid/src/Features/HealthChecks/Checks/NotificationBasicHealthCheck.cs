/*
 * Treats notifications as enabled only when the app-level notification switch is on and the
 * PostNotifications permission status is Granted. A missing Context or NotificationManager reports
 * false. RequestAsync mirrors the microphone check. It returns true when already enabled. It opens
 * app settings when a rationale should be shown. Otherwise it prompts for PostNotifications on the
 * main thread. A prompt cannot turn the app-level switch back on, so with the switch off and no
 * rationale, the prompt's result alone decides the return value.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using App.Platform.Android.Features.HealthChecks.Utilities;
using Microsoft.Maui.ApplicationModel;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class NotificationBasicHealthCheck : IHealthCheck
{
    public NotificationBasicHealthCheck(InstanceProvider instanceProvider)
        => _instanceProvider = instanceProvider;

    public PermissionType PermissionType => PermissionType.NotificationBasic;

    public async Task<PermissionDataModel> CheckAsync()
        => new()
        {
            Type = PermissionType,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = Permissions.ShouldShowRationale<PostNotifications>(),
            CanRequest = true
        };
    public async Task<bool> IsEnabledAsync()
    {
        var context = _instanceProvider.Get<Context>();
        if (context is null) return false;
        var manager = NotificationManager.FromContext(context);
        if (manager is null) return false;

        var isEnabled = manager.AreNotificationsEnabled();
        // The permission is queried only when the switch is on; a switch that is off
        // short-circuits the check to false.
        if (isEnabled is true)
            isEnabled = (await Permissions.CheckStatusAsync<PostNotifications>().ConfigureAwait(false)) is PermissionStatus.Granted;
        return isEnabled;
    }
    public async Task<bool> RequestAsync()
    {
        var permission = await CheckAsync().ConfigureAwait(false);
        if (permission.IsEnabled is true) return true;
        // When the platform asks for a rationale, the user is sent to settings instead of seeing
        // the prompt again.
        if (permission.ShowRationale is true) return RedirectHandler.OpenSettings(_instanceProvider.Get<Context>());
        // The prompt runs on the main thread, and only a Granted status counts as success.
        return await MainThread.InvokeOnMainThreadAsync(Permissions.RequestAsync<PostNotifications>).ConfigureAwait(false) is PermissionStatus.Granted;
    }

    private readonly InstanceProvider _instanceProvider;
}
