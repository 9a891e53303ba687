using DalraRix.AudioServer.Core.Packets.Models;
using System.Text.Json.Serialization;

namespace App.Core.Features.PushToTalk.Events;

/// <summary>
/// The page's view of a ClientConnect packet: a client that is in the channel, by id and name.
/// </summary>
public sealed class ClientConnectJson(ClientConnect packet)
{
    [JsonPropertyName("id")]
    public int Id { get; } = packet.Id;

    [JsonPropertyName("name")]
    public string Name { get; } = packet.Name;
}
