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
    /// The API client is built once here. Every lookup goes through CacheService under the key
    /// "groupMembers.GetAsync".
    /// </summary>
    public GroupMembersService(HttpProvider httpProvider, CacheService cacheService)
    {
        _api        = httpProvider.For<IGroupMembersApi>();
        _cacheService = cacheService;
    }

    public async Task<IApiResponse<List<GroupMemberViewModel>>> GetAsync(int id)
    {
        return await _cacheService.CacheAsync("groupMembers.GetAsync",
                () => _api.GetAsync(id).OrDefault())
            .ConfigureAwait(false);
    }
}
