/*
 * Checks the device-wide location switch rather than an app permission, through the
 * LocationManager of the provider's Context; a missing Context or manager counts as off. A request
 * asks Google Play services whether location settings satisfy a balanced-power location request.
 * If the user can fix the settings, the system resolution dialog is started on the current
 * Activity and false is returned, because the user's answer arrives later.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Locations;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Dependencies.Providers;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class LocationSystemHealthCheck(InstanceProvider instanceProvider) : IHealthCheck
{
    #region Properties

    public PermissionType PermissionType => PermissionType.LocationSystem;

    #endregion

    #region Methods

    public async Task<PermissionDataModel> CheckAsync()
    {
        return new PermissionDataModel
        {
            Type = PermissionType.LocationSystem,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = false,
            CanRequest = true
        };
    }

    public Task<bool> IsEnabledAsync()
    {
        var context = instanceProvider.Get<Context>();
        if (context is null)
            return Task.FromResult(false);

        var locationManager = LocationManager.FromContext(context);
        if (locationManager is null)
            return Task.FromResult(false);

        return Task.FromResult(locationManager.IsLocationEnabled);
    }

    public async Task<bool> RequestAsync()
    {
        if (await IsEnabledAsync().ConfigureAwait(false))
            return true;

        var context = instanceProvider.Get<Context>();
        if (context is null)
            return false;

        // The builder takes the update interval in milliseconds, here 600000 ms (ten minutes);
        // balanced power accuracy is the level the settings check asks the device to support.
        var request = new LocationRequest.Builder(600000).SetPriority(Priority.PriorityBalancedPowerAccuracy).Build();
        var builder = new LocationSettingsRequest.Builder().AddLocationRequest(request).SetAlwaysShow(true);

        try
        {
            await LocationServices.GetSettingsClient(context).CheckLocationSettingsAsync(builder.Build());
        }
        catch (ResolvableApiException exception) when (exception.StatusCode == CommonStatusCodes.ResolutionRequired)
        {
            var activity = instanceProvider.Get<Activity>();
            if (activity is not null) exception.StartResolutionForResult(activity, int.MaxValue);

            return false;
        }

        return true;
    }

    #endregion
}
