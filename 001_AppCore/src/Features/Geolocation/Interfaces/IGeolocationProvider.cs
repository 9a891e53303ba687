/*
 * Platform contract that returns a geolocation result asynchronously.
 */
using App.Core.Features.Geolocation.Handlers;

namespace App.Core.Features.Geolocation.Interfaces;

public interface IGeolocationProvider
{
    Task<GeolocationResult> GetAsync();
}
