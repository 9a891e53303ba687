/*
 * Answers the "geolocation.getAsync" event with the position or failure that the geolocation
 * provider reports, as a GeolocationResult. Each factory method on GeolocationResult sets one
 * fixed status string; only PermissionDenied fills PermissionType, and only Success fills the
 * coordinates.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using App.Core.Features.Geolocation.Interfaces;
using App.Core.Features.HealthChecks;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Features.Geolocation.Handlers;

/// <summary>
/// Status tells the page which outcome this is: "success" carries the position, "permissionDenied"
/// the permission type, the others name what failed.
/// </summary>
public sealed class GeolocationResult
{
    /// <summary>
    /// Left at 0 for every result other than success but still serialised, so 0,0 is not a position
    /// by itself.
    /// </summary>
    [JsonPropertyName("latitude")]
    public double Latitude { get; set; }

    [JsonPropertyName("longitude")]
    public double Longitude { get; set; }

    /// <summary>
    /// Nullable and omitted from the JSON when null, so it appears only on permissionDenied
    /// results.
    /// </summary>
    [JsonPropertyName("permissionType")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PermissionType? PermissionType { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;

    public static GeolocationResult ContextNull() => new() { Status = "contextNull" };

    public static GeolocationResult IOException() => new() { Status = "ioException" };

    public static GeolocationResult LocationNull() => new() { Status = "locationNull" };

    public static GeolocationResult NullPointerException() => new() { Status = "nullPointerException" };

    public static GeolocationResult PermissionDenied(PermissionType permissionType) => new() { Status = "permissionDenied", PermissionType = permissionType };

    public static GeolocationResult SecurityException() => new() { Status = "securityException" };

    public static GeolocationResult ServiceNull() => new() { Status = "serviceNull" };

    public static GeolocationResult Success(double latitude, double longitude) => new() { Status = "success", Latitude = latitude, Longitude = longitude };
}

internal sealed class GeolocationEventHandler : IEventHandler
{
    private readonly IGeolocationProvider _geolocationProvider;

    public GeolocationEventHandler(IGeolocationProvider geolocationProvider)
    {
        _geolocationProvider = geolocationProvider;
    }

    public Task<object> EventAsync(string name, JsonNode node)
    {
        // The event body is ignored; other names return null instead of a task.
        return name switch
        {
            "geolocation.getAsync" => GetAsync()
                .AsEvent(),
            _ => null
        };
    }

    /// <summary>
    /// Passes the provider's result through unchanged.
    /// </summary>
    private async Task<GeolocationResult> GetAsync()
    {
        return await _geolocationProvider.GetAsync().ConfigureAwait(false);
    }
}
