using System.Text.Json.Serialization;

namespace App.Core.Features.PushToTalk;

/// <summary>
/// Request body for "pushToTalk.buttonAsync": whether the talk button is held.
/// </summary>
public sealed class ChangeRequest
{
    [JsonPropertyName("isEnabled")]
    public bool IsEnabled { get; set; }
}
