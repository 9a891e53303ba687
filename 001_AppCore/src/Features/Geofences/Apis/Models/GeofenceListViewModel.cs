/*
 * Geofence list response; Items starts empty, so a body without "items" yields no geofences.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace App.Core.Features.Geofences.Apis.Models;

public sealed class GeofenceListViewModel
{
    [JsonPropertyName("items")]
    public List<GeofenceItemViewModel> Items { get; set; } = new();
}
