using System.Text.Json.Serialization;

namespace App.Core.Features.Tenant.Apis.Models;

/// <summary>
/// Modules names the tenant's enabled modules, such as "PushToTalk" or "IncidentLocation".
/// </summary>
public sealed class TenantSettingsViewModel
{
    [JsonPropertyName("app")]
    public TenantAppSettingsViewModel App { get; set; } = new();

    [JsonPropertyName("modules")]
    public List<string> Modules { get; set; } = new();
}
