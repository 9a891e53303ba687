/*
 * Adds Android build details to the shared device metrics; each one defaults to an empty string.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.Devices.Apis.Models;

public sealed class PushDeviceMetricsAndroidViewModel : PushDeviceMetricsViewModel
{
    /// <summary>
    /// Serialised as "fullName", not under the property's own name.
    /// </summary>
    [JsonPropertyName("fullName")]
    public string BuildFullName { get; init; } = string.Empty;

    [JsonPropertyName("buildManufacturer")]
    public string BuildManufacturer { get; init; } = string.Empty;

    [JsonPropertyName("buildProduct")]
    public string BuildProduct { get; init; } = string.Empty;
}
