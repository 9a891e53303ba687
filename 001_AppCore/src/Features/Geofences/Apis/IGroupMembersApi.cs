/*
 * Refit client that sends a batch of group member patches in one PATCH request.
 */
using App.Core.Features.Geofences.Apis.Models;
using Refit;

namespace App.Core.Features.Geofences.Apis;

public interface IGroupMembersApi
{
    [Patch("/api/v1/GroupMembers")]
    Task<IApiResponse> PatchAsync(IEnumerable<GroupMemberPatchModel> patches);
}
