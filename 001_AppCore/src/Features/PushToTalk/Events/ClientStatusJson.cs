using DalraRix.AudioServer.Core.Packets.Models;
using System.Text.Json.Serialization;

namespace App.Core.Features.PushToTalk.Events;

/// <summary>
/// The page's view of a ClientStatus packet: whether that client is sending audio now.
/// </summary>
public sealed class ClientStatusJson(ClientStatus packet)
{
    [JsonPropertyName("id")]
    public int Id { get; } = packet.Id;

    [JsonPropertyName("isSending")]
    public bool IsSending { get; } = packet.IsSending;
}
