/*
 * Treats location permission as healthy only when MAUI reports the always (background) location
 * permission as granted. The rationale flag decides how a request proceeds. When it is set, the
 * user is sent to the app's settings page and false is returned. Otherwise the runtime permission
 * dialog is shown on the main thread, and its result is the answer.
 */
using Android.Content;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using App.Platform.Android.Features.HealthChecks.Utilities;
using Microsoft.Maui.ApplicationModel;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class LocationBasicHealthCheck(InstanceProvider instanceProvider) : IHealthCheck
{
    #region Properties

    public PermissionType PermissionType => PermissionType.LocationBasic;

    #endregion

    #region Methods

    public async Task<PermissionDataModel> CheckAsync()
    {
        var deniedLocationWhenInUseRequest = Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();
        // This is negated, so it is true when no rationale would be shown for always-location.
        // With no rationale for either permission, ShowRationale still comes out true, and a
        // request goes to settings.
        var deniedLocationAlwaysRequest = !Permissions.ShouldShowRationale<Permissions.LocationAlways>();

        return new PermissionDataModel
        {
            Type = PermissionType.LocationBasic,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = deniedLocationWhenInUseRequest || deniedLocationAlwaysRequest,
            CanRequest = true
        };
    }

    public async Task<bool> IsEnabledAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>().ConfigureAwait(false);

        return status is PermissionStatus.Granted;
    }

    public async Task<bool> RequestAsync()
    {
        var data = await CheckAsync().ConfigureAwait(false);
        if (data.IsEnabled)
            return true;
        if (data.ShowRationale)
            return RedirectHandler.OpenSettings(instanceProvider.Get<Context>());

        // MAUI permission requests must run on the main thread, so the request is passed as a
        // method group and started there.
        return await MainThread.InvokeOnMainThreadAsync(Permissions.RequestAsync<Permissions.LocationAlways>)
            .ConfigureAwait(false) is PermissionStatus.Granted;
    }

    #endregion
}
