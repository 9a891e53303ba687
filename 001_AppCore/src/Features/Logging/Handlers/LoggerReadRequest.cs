/*
 * Request body for logger reads: the maximum number of entries to return.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.Logging.Handlers;

internal sealed class LoggerReadRequest
{
    [JsonPropertyName("max")]
    public int Max { get; set; }
}
