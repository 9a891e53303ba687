/*
 * Body for setting a group member's availability; Reason is fixed at "APP_GEOFENCE" and is
 * serialised every time.
 */
using System.Text.Json.Serialization;

namespace App.Core.Features.Geofences.Apis.Models;

public sealed class GroupMemberPatchModel
{
    [JsonPropertyName("available")]
    public bool Available { get; set; }

    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("reason")]
    public string Reason => "APP_GEOFENCE";
}
