/*
 * JSON shape of one permission's state: its type, whether it is enabled, whether it can be
 * requested, and whether a rationale should be shown.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.HealthChecks;

public sealed class PermissionDataModel
{
    [JsonPropertyName("canRequest")]
    public bool CanRequest { get; set; }

    [JsonPropertyName("isEnabled")]
    public bool IsEnabled { get; set; }

    [JsonPropertyName("showRationale")]
    public bool ShowRationale { get; set; }

    [JsonPropertyName("type")]
    public PermissionType Type { get; set; }
}
