/*
 * Device metrics shared by both platforms: the app and OS versions and a map from health check
 * name to an enabled flag, all starting empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace App.Core.Features.Devices.Apis.Models;

public class PushDeviceMetricsViewModel
{
    [JsonPropertyName("appVersion")]
    public string AppVersion { get; init; } = string.Empty;

    [JsonPropertyName("healthChecks")]
    public Dictionary<string, bool> HealthChecks { get; init; } = new();

    [JsonPropertyName("systemVersion")]
    public string SystemVersion { get; init; } = string.Empty;
}
