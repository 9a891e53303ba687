/*
 * Refit client that fetches tenant settings, the model that BiometricsService.UpdateWith consumes.
 */
using App.Core.Features.Tenant.Apis.Models;
using Refit;

namespace App.Core.Features.Tenant.Apis;

internal interface ITenantSettingsApi
{
    [Get("/api/v1/Tenants/Settings")]
    Task<IApiResponse<TenantSettingsViewModel>> GetSettingsAsync();
}
