/*
 * Responds to "token.setAsync" by rerunning the foreground-service decision in the background
 * after a one-second delay. It passes forceCheck true, so the membership lookup is skipped.
 */
using System.Text.Json.Nodes;
using App.Core.Features.Logging.Providers;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Utilities.Background.Components.Extensions;
using App.Platform.Android.Utilities.Background.Services;
using Logger = App.Core.Features.Logging.Logger;

namespace App.Platform.Android.Utilities.Background.Handlers;

internal sealed class EventWatchHandler : IEventHandler
{

    private readonly Core.Utilities.Dependencies.Providers.InstanceProvider _instanceProvider;

    private readonly Logger _logger;

    public EventWatchHandler(Core.Utilities.Dependencies.Providers.InstanceProvider instanceProvider, LoggerProvider loggerProvider)
    {
        _instanceProvider = instanceProvider;
        _logger = loggerProvider.For(nameof(EventWatchHandler));
    }

    public Task<object?> EventAsync(string name, JsonNode node)
    {
        return name switch
        {
            "token.setAsync" => CheckToken(),
            _ => null
        };
    }

    private Task<object?> CheckToken()
    {
        // Fire-and-forget: the handler returns null at once, so the event's sender does not wait
        // for the delay or the start.
        OnTokenAsync().Track();
        return null;
    }

    private async Task OnTokenAsync()
    {

        // Context
        var context = _instanceProvider.Get<global::Android.Content.Context>();

        // Ensure
        await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
        
        // Log
        await _logger.InfoAsync("OnTokenAsync").ConfigureAwait(false);
        
        // Foreground
        await context.RegisterBackgroundAsync(nameof(EventWatchHandler), true).ConfigureAwait(false);

    }

}
