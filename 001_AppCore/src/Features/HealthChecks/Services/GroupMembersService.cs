using App.Core.Features.HealthChecks.Apis;
using App.Core.Features.HealthChecks.Apis.Models;
using App.Core.Utilities.Apis.Extensions;
using App.Core.Utilities.Apis.Providers;
using App.Core.Utilities.Apis.Services;
using Refit;

namespace App.Core.Features.HealthChecks.Services;

public sealed class GroupMembersService
{
    private readonly IGroupMembersApi _api;
    private readonly CacheService _cacheService;

    /// <summary>
    /// The API client is built once here. Every lookup goes through CacheService under a key of
    /// "groupMembers.GetAsync" and the member id, so each member gets its own groups.
    /// </summary>
    public GroupMembersService(HttpProvider httpProvider, CacheService cacheService)
    {
        _api        = httpProvider.For<IGroupMembersApi>();
        _cacheService = cacheService;
    }

    public async Task<IApiResponse<List<GroupMemberViewModel>>> GetAsync(int id)
    {
        return await _cacheService.CacheAsync($"groupMembers.GetAsync.{id}",
                () => _api.GetAsync(id).OrDefault())
            .ConfigureAwait(false);
    }
}
