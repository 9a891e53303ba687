/*
 * System.Text.Json helpers with default options: deserializing JSON null gives a new T, not null,
 * and a null node from serializing becomes an empty object.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace App.Core.Utilities.Extensions;

public static class JsonExtensions
{
    public static T FromJson<T>(this JsonNode source) where T : new()
    {
        return source.Deserialize<T>() ?? new();
    }

    public static T FromJson<T>(this string source) where T : new()
    {
        return JsonSerializer.Deserialize<T>(source) ?? new();
    }

    public static string ToJson(this object source)
    {
        return JsonSerializer.Serialize(source);
    }

    public static JsonNode ToJsonNode(this object source)
    {
        return JsonSerializer.SerializeToNode(source) ?? new JsonObject();
    }
}
