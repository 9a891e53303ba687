using App.Core.Features.Tenant.Apis;
using App.Core.Features.Tenant.Apis.Models;
using App.Core.Utilities.Apis.Extensions;
using App.Core.Utilities.Apis.Providers;
using Refit;

namespace App.Core.Features.Tenant.Services;

public sealed class TenantService
{
    private readonly ITenantSettingsApi _api;

    public TenantService(HttpProvider httpProvider)
    {
        _api = httpProvider.For<ITenantSettingsApi>();
    }

    /// <summary>
    /// Not cached, so every call, each retry of UpdateService included, asks the server again.
    /// </summary>
    public async Task<IApiResponse<TenantSettingsViewModel>> SettingsAsync()
    {
        return await _api.GetSettingsAsync().OrDefault().ConfigureAwait(false);
    }
}
