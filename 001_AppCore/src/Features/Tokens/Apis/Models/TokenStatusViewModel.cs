using System.Text.Json.Serialization;

namespace App.Core.Features.Tokens.Apis.Models;

/// <summary>
/// The app versions the server asks for, e.g. "1.2.3"; empty when the server names none.
/// </summary>
public sealed class TokenStatusViewModel
{
    [JsonPropertyName("minimalAppVersion")]
    public string MinimalAppVersion { get; set; } = string.Empty;

    [JsonPropertyName("recommendedAppVersion")]
    public string RecommendedAppVersion { get; set; } = string.Empty;
}
