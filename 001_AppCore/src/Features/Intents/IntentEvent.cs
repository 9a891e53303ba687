/*
 * Queued intent: a name and a JSON value, serialized as "name" and "value", defaulting to empty.
 */
namespace App.Core.Features.Intents;

using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

public sealed class IntentEvent
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("value")]
    public JsonNode Value { get; set; } = new JsonObject();
}
