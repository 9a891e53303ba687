using DalraRix.AudioServer.Core.Packets.Models;
using System.Text.Json.Serialization;

namespace App.Core.Features.PushToTalk.Events;

/// <summary>
/// The page's view of a BasicStatus packet: whether the link to the audio server is degraded.
/// </summary>
public sealed class BasicStatusJson(BasicStatus packet)
{
    [JsonPropertyName("isDegraded")]
    public bool IsDegraded { get; } = packet.IsDegraded;
}
