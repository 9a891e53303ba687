/*
 * JSON shape of an event: a numeric id, a name string and a free-form value node that defaults to
 * an empty object.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace App.Core.Utilities.Events;

public sealed class WebViewEvent
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("value")]
    public JsonNode Value { get; set; } = new JsonObject();
}
