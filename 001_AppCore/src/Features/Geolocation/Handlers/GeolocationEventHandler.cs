using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using App.Core.Features.Geolocation.Interfaces;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Features.Geolocation.Handlers;

public sealed class GeolocationResult
{
    [JsonPropertyName("latitude")]
    public double Latitude { get; set; }

    [JsonPropertyName("longitude")]
    public double Longitude { get; set; }
}

/// <summary>
/// Serves "geolocation.getAsync"; any other name returns null.
/// </summary>
internal sealed class GeolocationEventHandler : IEventHandler
{
    private readonly IGeolocationProvider _geolocationProvider;

    public GeolocationEventHandler(IGeolocationProvider geolocationProvider)
    {
        _geolocationProvider = geolocationProvider;
    }

    /// <summary>
    /// Null signals that the event name is not handled here.
    /// </summary>
    public Task<object> EventAsync(string name, JsonNode node)
    {
        return name switch
        {
            "geolocation.getAsync" => GetAsync()
                .AsEvent(),
            _ => null
        };
    }

    private async Task<GeolocationResult> GetAsync()
    {
        return await _geolocationProvider.GetAsync().ConfigureAwait(false);
    }
}
