/*
 * Refit client that fetches the geofence list with a GET request.
 */
using App.Core.Features.Geofences.Apis.Models;
using Refit;

namespace App.Core.Features.Geofences.Apis;

internal interface IGeofencesApi
{
    [Get("/api/v1/Geofences")]
    Task<IApiResponse<GeofenceListViewModel>> GetAsync();
}
