/*
 * JSON request shape with a single "key" string, empty by default.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.Data.Handlers;

internal sealed class DataGetRequest
{
    [JsonPropertyName("key")]
    public string Key { get; set; } = string.Empty;
}
