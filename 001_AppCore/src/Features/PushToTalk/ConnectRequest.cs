using System.Text.Json.Serialization;

namespace App.Core.Features.PushToTalk;

/// <summary>
/// Request body for "pushToTalk.connectAsync": the channel to join and the name shown to others.
/// </summary>
public sealed class ConnectRequest
{
    [JsonPropertyName("channelId")]
    public string ChannelId { get; set; } = string.Empty;

    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; } = string.Empty;
}
