/*
 * Drives the geofencing and geolocation services from state fetched from the server. TickAsync
 * fetches that state and, on OK, passes the same content to both services. On Unauthorized it
 * clears both with a null state and then hands the response to the stop provider. Any other status
 * is only logged. IntentAsync forwards an incoming intent to both services, and StopAsync clears
 * both; in every method the geofencing service is handled before the geolocation service.
 */
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using App.Core.Features.Geofences.Services;
using App.Core.Features.Logging;
using App.Core.Features.Logging.Providers;
using App.Core.Utilities.Background.Interfaces;
using App.Platform.Android.Features.Geofences.Services;
using Java.Lang;

namespace App.Platform.Android.Features.Geofences;

internal sealed class GeofenceFeature(
    GeofencesService geofencesService,
    GeofencingService geofencingService,
    GeolocationService geolocationService,
    LoggerProvider loggerProvider,
    IStopProvider stopProvider)
{
    public async Task IntentAsync(Intent? intent)
    {
        await geofencingService.IntentAsync(intent).ConfigureAwait(false);
        await geolocationService.IntentAsync(intent).ConfigureAwait(false);
    }
    public async Task StopAsync()
    {
        await geofencingService.UpdateAsync(state: null).ConfigureAwait(false);
        await geolocationService.UpdateAsync(state: null).ConfigureAwait(false);
    }
    public async Task TickAsync()
    {
        try
        {
            var response = await geofencesService.GetAsync().ConfigureAwait(false);
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    await geofencingService.UpdateAsync(response.Content).ConfigureAwait(false);
                    await geolocationService.UpdateAsync(response.Content).ConfigureAwait(false);
                    break;
                case HttpStatusCode.Unauthorized:
                    await geofencingService.UpdateAsync(state: null).ConfigureAwait(false);
                    await geolocationService.UpdateAsync(state: null).ConfigureAwait(false);
                    // Both services are cleared before the stop provider sees the response, so
                    // neither keeps the last state the server sent.
                    await stopProvider.ValidateResponseAsync(response).ConfigureAwait(false);
                    break;
                default:
                    await _logger.DebugAsync(nameof(TickAsync), response.StatusCode);
                    break;
            }
        }
        catch (SecurityException exception)
        {
            // Only Java.Lang.SecurityException is caught here. It is logged as a warning, and any
            // service update already applied before the throw stays in place; other exceptions
            // reach the caller.
            await _logger.WarnAsync(nameof(TickAsync), exception).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Built from the primary constructor's logger provider when the instance is created, and
    /// shared by every method.
    /// </summary>
    private readonly Logger _logger = loggerProvider.For(nameof(GeofenceFeature));
}
