/*
 * JSON request shape with "key" and "value" strings, each defaulting to empty rather than null.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.Data.Handlers;

internal sealed class DataSetRequest
{
    [JsonPropertyName("key")]
    public string Key { get; set; } = string.Empty;

    [JsonPropertyName("value")]
    public string Value { get; set; } = string.Empty;
}
