/*
 * Device registration body that UpdateService serialises to detect changes and sends through the
 * device API, with metrics for each platform and a monitor flag.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.Devices.Apis.Models;

public sealed class PushDeviceViewModel
{
    [JsonPropertyName("android")]
    public PushDeviceMetricsAndroidViewModel Android { get; init; }

    [JsonPropertyName("iOS")]
    public PushDeviceMetricsViewModel Ios { get; init; }

    [JsonPropertyName("model")]
    public string Model { get; init; }

    [JsonPropertyName("monitor")]
    public MonitorDeviceViewModel Monitor { get; set; }

    /// <summary>
    /// Get-only, so it is always written as "Firebase" and is never set from JSON.
    /// </summary>
    [JsonPropertyName("network")]
    public string Network { get; } = "Firebase";

    [JsonPropertyName("registrationId")]
    public string RegistrationId { get; init; }
}
