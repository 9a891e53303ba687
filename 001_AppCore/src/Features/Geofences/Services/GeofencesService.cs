/*
 * Fetches the geofence list through a Refit client built by HttpProvider and routes the call
 * through CacheService under one fixed key.
 */
using System.Threading.Tasks;
using App.Core.Features.Geofences.Apis;
using App.Core.Features.Geofences.Apis.Models;
using App.Core.Utilities.Apis.Extensions;
using App.Core.Utilities.Apis.Providers;
using App.Core.Utilities.Apis.Services;
using Refit;

namespace App.Core.Features.Geofences.Services;

public sealed class GeofencesService
{
    private readonly IGeofencesApi _api;
    private readonly CacheService _cacheService;

    public GeofencesService(
        HttpProvider httpProvider,
        CacheService cacheService)
    {
        _api = httpProvider.For<IGeofencesApi>();
        _cacheService = cacheService;
    }

    public async Task<IApiResponse<GeofenceListViewModel>> GetAsync()
    {
        // The request takes no parameters, so every caller shares the single cache key
        // "geofences.GetAsync".
        return await _cacheService.CacheAsync("geofences.GetAsync", () => _api.GetAsync().OrDefault())
            .ConfigureAwait(false);
    }
}
