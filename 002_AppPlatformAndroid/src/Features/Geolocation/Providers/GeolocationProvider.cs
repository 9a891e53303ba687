/*
 * Returns a one-shot, high-accuracy position from the Android fused location client and turns each
 * failure into a GeolocationResult instead of throwing. GetAsync first creates the client lazily
 * from the Context given by the instance provider and keeps it for later calls. It then runs the
 * location permission checks in registration order, stopping at the first that is off. Only then
 * does it request the current location. The Java IO, null-pointer and security exceptions that
 * this request can throw each map to their own result kind.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Location;
using App.Core.Features.Geolocation.Handlers;
using App.Core.Features.Geolocation.Interfaces;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Features.Logging;
using App.Core.Features.Logging.Providers;
using App.Core.Utilities.Dependencies.Providers;
using CancellationTokenSource = Android.Gms.Tasks.CancellationTokenSource;
using IOException = Java.IO.IOException;
using NullPointerException = Java.Lang.NullPointerException;
using SecurityException = Java.Lang.SecurityException;

namespace App.Platform.Android.Features.Geolocation.Providers;

internal sealed class GeolocationProvider : IGeolocationProvider
{
    public GeolocationProvider(
        IEnumerable<IHealthCheck> healthChecks,
        InstanceProvider instanceProvider,
        LoggerProvider loggerProvider)
    {
        // Its token is passed to every location request. Nothing in this class cancels it, so each
        // request runs until the platform completes it.
        _cancellationTokenSource = new CancellationTokenSource();
        // Only the location permission and switch checks apply here. With neither registered, no
        // permission check runs before the location request.
        _healthChecks = FilterRequiredPermissions(healthChecks);
        _instanceProvider = instanceProvider;
        _logger = loggerProvider.For(nameof(GeolocationProvider));
    }

    public async Task<GeolocationResult> GetAsync()
    {
        // The client is created on the first call only. An early return below leaves _client null,
        // so the next call tries again.
        if (_client is null)
        {
            var context = _instanceProvider.Get<Context>();
            if (context is null)
            {
                await _logger.ErrorAsync($"{nameof(GetAsync)}: {nameof(Context)} is null");
                return GeolocationResult.ContextNull();
            }
            _client = LocationServices.GetFusedLocationProviderClient(context);
            // A null client returns ServiceNull and is not cached, so a later call retries
            // creating it.
            if (_client is null)
            {
                await _logger.ErrorAsync($"{nameof(GetAsync)}: {nameof(GetAsync)} is null");
                return GeolocationResult.ServiceNull();
            }
        }

        // _healthChecks is a deferred Where, so the filter runs again on each call. Example: if
        // LocationBasic is off, the method returns PermissionDenied(LocationBasic) and no location
        // request is made.
        foreach (var healthCheck in _healthChecks)
        {
            var isEnabled = await healthCheck.IsEnabledAsync().ConfigureAwait(false);
            if (isEnabled is false)
            {
                await _logger.ErrorAsync($"{nameof(GetAsync)}: {healthCheck.PermissionType} is denied");
                return GeolocationResult.PermissionDenied(healthCheck.PermissionType);
            }
        }

        try
        {
            var priority = Priority.PriorityHighAccuracy;
            var cancellationToken = _cancellationTokenSource.Token;
            // There is no ConfigureAwait(false) on this await, so the code after it resumes on the
            // captured context.
            var location = await _client.GetCurrentLocationAsync(priority, cancellationToken);
            // A completed request with no fix is reported as LocationNull, never as a success with
            // default coordinates.
            if (location is null)
            {
                await _logger.ErrorAsync($"{nameof(GetAsync)}: {nameof(location)} is null");
                return GeolocationResult.LocationNull();
            }
            await _logger.DebugAsync($"{nameof(GetAsync)}({nameof(location.Latitude)})", location.Latitude);
            await _logger.DebugAsync($"{nameof(GetAsync)}({nameof(location.Longitude)})", location.Longitude);
            return GeolocationResult.Success(location.Latitude, location.Longitude);
        }
        catch (IOException)
        {
            // Only these three Java exception types are mapped to results; any other exception
            // escapes to the caller.
            await _logger.ErrorAsync($"{nameof(GetAsync)}: {nameof(IOException)}");
            return GeolocationResult.IOException();
        }
        catch (NullPointerException)
        {
            await _logger.ErrorAsync($"{nameof(GetAsync)}: {nameof(NullPointerException)}");
            return GeolocationResult.NullPointerException();
        }
        catch (SecurityException)
        {
            await _logger.ErrorAsync($"{nameof(GetAsync)}: {nameof(SecurityException)}");
            return GeolocationResult.SecurityException();
        }
    }

    /// <summary>
    /// Keeps only the checks whose type is LocationBasic or LocationSystem; every other injected
    /// check is ignored here.
    /// </summary>
    private static IEnumerable<IHealthCheck> FilterRequiredPermissions(
        IEnumerable<IHealthCheck> healthChecks)
        => healthChecks.Where(healthCheck => healthCheck.PermissionType is
            PermissionType.LocationBasic or
            PermissionType.LocationSystem);

    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly IEnumerable<IHealthCheck> _healthChecks;
    private readonly InstanceProvider _instanceProvider;
    private readonly Logger _logger;
    /// <summary>
    /// Stays null until a client is created successfully, then keeps that client for all later
    /// calls.
    /// </summary>
    private IFusedLocationProviderClient? _client;
}
