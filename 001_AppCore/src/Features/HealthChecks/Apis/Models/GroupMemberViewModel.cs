/*
 * Group membership whose GroupInstance defaults to an empty instance, so a missing one reads as
 * push-to-talk disabled.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.HealthChecks.Apis.Models;

public sealed class GroupMemberViewModel
{
    [JsonPropertyName("groupInstance")]
    public GroupInstanceViewModel GroupInstance { get; set; } = new();
}
