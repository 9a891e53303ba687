using System.Text.Json.Serialization;

namespace App.Core.Features.Tenant.Apis.Models;

/// <summary>
/// The tenant's policy for the app.
/// </summary>
public sealed class TenantAppSettingsViewModel
{
    [JsonPropertyName("forceBiometrics")]
    public bool ForceBiometrics { get; set; }
}
