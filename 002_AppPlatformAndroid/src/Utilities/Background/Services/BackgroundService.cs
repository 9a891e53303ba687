/*
 * Holds the user switch for the foreground services and stores it under the
 * "disableForegroundService" key; an empty or missing value means enabled. SetAsync acts only when
 * the value changes. Enabling starts the right component through RegisterBackgroundAsync.
 * Disabling stops both components and the geofence feature through StopOnceAsync, which
 * StopProvider also calls on logout.
 */
using App.Core.Utilities.Dependencies.Providers;
using App.Platform.Android.Features.Data.Providers;
using App.Platform.Android.Features.Geofences;
using App.Platform.Android.Features.Geofences.Components;
using App.Platform.Android.Utilities.Background.Components;
using App.Platform.Android.Utilities.Background.Components.Extensions;
using Android.Content;
using App.Core.Features.Logging.Providers;
using Logger = App.Core.Features.Logging.Logger;

namespace App.Platform.Android.Utilities.Background.Services;

internal sealed class BackgroundService
{

    private readonly GeofenceFeature _geofenceFeature;

    private readonly InstanceProvider _instanceProvider;
    
    private readonly Logger _logger;

    private readonly StorageProvider _storageProvider;

    public BackgroundService(GeofenceFeature geofenceFeature, InstanceProvider instanceProvider, LoggerProvider loggerProvider, StorageProvider storageProvider)
    {
        _geofenceFeature = geofenceFeature;
        _instanceProvider = instanceProvider;
        _logger = loggerProvider.For(nameof(BackgroundService));
        _storageProvider = storageProvider;
    }

    public bool IsEnabled
    {
        // Because the stored flag is inverted, a fresh install with no value counts as enabled.
        get => string.IsNullOrEmpty(_storageProvider.Get("disableForegroundService"));
        private set => _storageProvider.Set("disableForegroundService", value ? string.Empty : "true");
    }

    public async Task SetAsync(bool enabled)
    {
        if (enabled)
        {
            if (IsEnabled)
            {
                return;
            }

            var context = _instanceProvider.Get<Context>();
            await _logger.InfoAsync("Enabling foreground service").ConfigureAwait(false);
            // The flag must be written before RegisterBackgroundAsync, which reads IsEnabled and
            // would otherwise start nothing.
            IsEnabled = true;
            await context.RegisterBackgroundAsync(nameof(BackgroundService)).ConfigureAwait(false);
        }
        else if (IsEnabled)
        {
            await _logger.InfoAsync("Disabling foreground service").ConfigureAwait(false);
            IsEnabled = false;
            await StopOnceAsync().ConfigureAwait(false);
        }
    }

    public async Task StopOnceAsync()
    {
        
        // Throws when no Context has been registered; nothing is stopped in that case.
        var context = _instanceProvider.Get<Context>() ?? throw new Exception("Context is null");
        
        // Stop services
        context.StopService(new Intent(context, typeof(GeofenceComponent)));
        // Both components are stopped whichever one is running; stopping a service that is not
        // running has no effect.
        context.StopService(new Intent(context, typeof(MetricsComponent)));

        // Stop features
        await _geofenceFeature.StopAsync().ConfigureAwait(false);
        
    }

}
