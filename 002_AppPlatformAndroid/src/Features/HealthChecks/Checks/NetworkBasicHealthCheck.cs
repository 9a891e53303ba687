/*
 * Passes only when MAUI Connectivity reports full internet access, so a local-only or constrained
 * network counts as off. RequestAsync returns true at once when connected. Otherwise it opens the
 * system internet connectivity panel, if a Context is available, and returns false because it does
 * not wait for the user's choice.
 */
using System.Threading.Tasks;
using Android.Content;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using Microsoft.Maui.Networking;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class NetworkBasicHealthCheck : IHealthCheck
{
    public NetworkBasicHealthCheck(InstanceProvider instanceProvider)
        => _instanceProvider = instanceProvider;

    public PermissionType PermissionType => PermissionType.NetworkBasic;

    public async Task<PermissionDataModel> CheckAsync()
        => new()
        {
            Type = PermissionType,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = false,
            CanRequest = true
        };
    public Task<bool> IsEnabledAsync()
    {
        var isEnabled = Connectivity.NetworkAccess is NetworkAccess.Internet;
        return Task.FromResult(isEnabled);
    }
    public async Task<bool> RequestAsync()
    {
        if (await IsEnabledAsync().ConfigureAwait(false)) return true;
        _instanceProvider.Get<Context>()?
            .StartActivity(new Intent("android.settings.panel.action.INTERNET_CONNECTIVITY"));
        return false;
    }

    private readonly InstanceProvider _instanceProvider;
}
