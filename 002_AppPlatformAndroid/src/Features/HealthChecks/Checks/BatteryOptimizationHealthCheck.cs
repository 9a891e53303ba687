/*
 * Reports whether Android exempts this app from battery optimizations, using the PowerManager of
 * the Context held by the instance provider; a missing Context or PowerManager counts as not
 * enabled. A request cannot grant the exemption itself. It opens the app's system settings page
 * and returns false, and only a later check sees any change the user makes.
 */
using Android.Content;
using Android.OS;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Features.HealthChecks.Utilities;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class BatteryOptimizationHealthCheck(InstanceProvider instanceProvider) : IHealthCheck
{
    #region Properties

    public PermissionType PermissionType => PermissionType.BatteryOptimization;

    #endregion

    #region Methods

    public async Task<PermissionDataModel> CheckAsync()
    {
        return new PermissionDataModel
        {
            Type = PermissionType.BatteryOptimization,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = true,
            CanRequest = true
        };
    }

    public Task<bool> IsEnabledAsync()
    {
        var context = instanceProvider.Get<Context>();
        if (context is null)
            return Task.FromResult(false);

        var powerManager = PowerManager.FromContext(context);
        if (powerManager is null)
            return Task.FromResult(false);

        // The package name identifies this app to the power manager; true means the app is on the
        // exemption list.
        return Task.FromResult(powerManager.IsIgnoringBatteryOptimizations(context.PackageName!));
    }

    public async Task<bool> RequestAsync()
    {
        if (await IsEnabledAsync().ConfigureAwait(false))
            return true;

        RedirectHandler.OpenSettings(instanceProvider.Get<Context>());

        return false;
    }

    #endregion
}
