/*
 * Passes unless Android Data Saver restricts this app's background data, that is, when
 * RestrictBackgroundStatus is Enabled. A missing Context or ConnectivityManager reports false.
 * RequestAsync opens app settings when the check fails and returns false without waiting.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using App.Platform.Android.Features.HealthChecks.Utilities;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class NetworkDataSaverHealthCheck : IHealthCheck
{
    public NetworkDataSaverHealthCheck(InstanceProvider instanceProvider)
        => _instanceProvider = instanceProvider;

    public PermissionType PermissionType => PermissionType.NetworkDataSaverCellular;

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
        var connectivityManager = ConnectivityManager.FromContext(context);
        if (connectivityManager is null) return Task.FromResult(false);
        // Example: Whitelisted means Data Saver is on but this app is exempt, so it passes, as
        // does Disabled; only Enabled fails.
        var isEnabled = connectivityManager.RestrictBackgroundStatus is not RestrictBackgroundStatus.Enabled;
        return Task.FromResult(isEnabled);
    }
    public async Task<bool> RequestAsync()
    {
        if (await IsEnabledAsync().ConfigureAwait(false)) return true;
        // The settings call's result is ignored. The method returns false because any change the
        // user makes is not observed here.
        RedirectHandler.OpenSettings(_instanceProvider.Get<Context>());
        return false;
    }

    private readonly InstanceProvider _instanceProvider;
}
