/*
 * One geofence from the server: an id, a centre as latitude and longitude, a radius, and a remark
 * that defaults to an empty string.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.Geofences.Apis.Models;

public sealed class GeofenceItemViewModel
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("latitude")]
    public double Latitude { get; set; }

    [JsonPropertyName("longitude")]
    public double Longitude { get; set; }

    [JsonPropertyName("radius")]
    public float Radius { get; set; }

    [JsonPropertyName("remark")]
    public string Remark { get; set; } = string.Empty;
}
