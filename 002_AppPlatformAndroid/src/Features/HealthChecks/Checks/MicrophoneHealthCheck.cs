/*
 * Reports and requests the microphone runtime permission through MAUI Permissions. RequestAsync
 * first runs CheckAsync, which returns true at once when the permission is already granted. If the
 * platform says a rationale should be shown, it opens app settings instead of prompting and
 * returns that call's result. Otherwise it shows the system prompt and returns whether access was
 * granted.
 */
using System.Threading.Tasks;
using Android.Content;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using App.Platform.Android.Features.HealthChecks.Utilities;
using Microsoft.Maui.ApplicationModel;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class MicrophoneHealthCheck : IHealthCheck
{
    public MicrophoneHealthCheck(InstanceProvider instanceProvider)
        => _instanceProvider = instanceProvider;

    public PermissionType PermissionType => PermissionType.Microphone;

    public async Task<PermissionDataModel> CheckAsync()
        => new()
        {
            Type = PermissionType,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = Permissions.ShouldShowRationale<Permissions.Microphone>(),
            CanRequest = true
        };
    public async Task<bool> IsEnabledAsync()
        => (await Permissions.CheckStatusAsync<Permissions.Microphone>().ConfigureAwait(false)) is PermissionStatus.Granted;
    public async Task<bool> RequestAsync()
    {
        var permission = await CheckAsync().ConfigureAwait(false);
        if (permission.IsEnabled is true) return true;
        if (permission.ShowRationale is true) return RedirectHandler.OpenSettings(_instanceProvider.Get<Context>());
        // The permission prompt is marshalled to the main thread, where the platform dialog has to
        // be shown.
        return await MainThread.InvokeOnMainThreadAsync(Permissions.RequestAsync<Permissions.Microphone>).ConfigureAwait(false) is PermissionStatus.Granted;
    }

    private readonly InstanceProvider _instanceProvider;
}
