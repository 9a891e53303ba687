/*
 * Refit client that GETs the group members for an id placed in the URL path.
 */
using App.Core.Features.HealthChecks.Apis.Models;
using Refit;

namespace App.Core.Features.HealthChecks.Apis;

internal interface IGroupMembersApi
{
    [Get("/api/v1/GroupMembers/{id}")]
    Task<IApiResponse<List<GroupMemberViewModel>>> GetAsync(int id);
}
