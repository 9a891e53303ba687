using System.Text.Json.Serialization;

namespace App.Core.Features.Tokens.Handlers;

internal sealed class TokenSetRequest
{
    /// <summary>
    /// The session JWT; empty ends the session.
    /// </summary>
    [JsonPropertyName("token")]
    public string Token { get; set; } = string.Empty;
}
