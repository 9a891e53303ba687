using DalraRix.AudioServer.Core.Packets.Models;
using System.Text.Json.Serialization;

namespace App.Core.Features.PushToTalk.Events;

/// <summary>
/// The page's view of a ClientDisconnect packet: the id of the client that left.
/// </summary>
public sealed class ClientDisconnectJson(ClientDisconnect packet)
{
    [JsonPropertyName("id")]
    public int Id { get; } = packet.Id;
}
