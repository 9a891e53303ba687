/*
 * JSON model holding one "src" string, empty by default.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.HealthChecks;

public class HealthCheckDocumentModel
{
    [JsonPropertyName("src")]
    public string Src { get; set; } = string.Empty;
}
