/*
 * HealthChecksService reads its push-to-talk flag to decide whether the microphone check applies.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.HealthChecks.Apis.Models;

public sealed class GroupInstanceViewModel
{
    [JsonPropertyName("pushToTalkEnabled")]
    public bool PushToTalkEnabled { get; set; }
}
