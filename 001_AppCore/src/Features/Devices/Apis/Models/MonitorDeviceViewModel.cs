/*
 * Holds the flag that UpdateService sets when a device push comes from a signal update.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.Devices.Apis.Models;

public sealed class MonitorDeviceViewModel
{
    [JsonPropertyName("isSignal")]
    public bool IsSignal { get; init; }
}
