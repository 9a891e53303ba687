/*
 * Routes the "background.getAsync" and "background.setAsync" events to BackgroundService and
 * returns the result through AsEvent. Any other event name yields null.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Utilities.Background.Services;

namespace App.Platform.Android.Utilities.Background.Handlers;

internal sealed class BackgroundHandler : IEventHandler
{
    
    private readonly BackgroundService _backgroundService;

    public BackgroundHandler(BackgroundService backgroundService)
    {
        _backgroundService = backgroundService;
    }

    public Task<object?> EventAsync(string name, JsonNode node)
    {
        return name switch
        {
            "background.getAsync" => GetAsync().AsEvent(),
            "background.setAsync" => SetAsync(node.FromJson<BackgroundSetRequest>()).AsEvent(),
            _ => null
        };
    }

    private Task<bool> GetAsync()
    {
        return Task.FromResult(_backgroundService.IsEnabled);
    }

    private async Task SetAsync(BackgroundSetRequest request)
    {
        await _backgroundService.SetAsync(request.Enabled).ConfigureAwait(false);
    }
}

/// <summary>
/// Request body for setting the switch; the JSON property "enabled" maps to Enabled.
/// </summary>
public class BackgroundSetRequest
{
    
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

}
