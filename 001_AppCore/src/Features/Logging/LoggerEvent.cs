/*
 * Holds one log record as plain strings, with JSON names set by attributes, and gives a short
 * one-line text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace App.Core.Features.Logging;

public sealed class LoggerEvent
{
    [JsonPropertyName("fullName")]
    public string FullName { get; set; } = String.Empty;

    [JsonPropertyName("level")]
    public String Level { get; set; } = String.Empty;

    [JsonPropertyName("properties")]
    public IDictionary<String, String> Properties { get; set; } =
        new Dictionary<String, String>();

    [JsonPropertyName("timestamp")]
    public String Timestamp { get; set; } = String.Empty;

    [JsonPropertyName("version")]
    public String Version { get; set; } = String.Empty;

    /// <summary>
    /// Gives the full name, a space, then key=value pairs joined by commas, e.g. "Sync.Start
    /// Count=3,Mode=full"; Level, Timestamp and Version are left out.
    /// </summary>
    public override String ToString()
    {
        IEnumerable<String> results = Properties.Select(kvp => kvp.Key + "=" + kvp.Value);
        String fields = String.Join(",",  results);

        return $"{FullName} {fields}";
    }
}
