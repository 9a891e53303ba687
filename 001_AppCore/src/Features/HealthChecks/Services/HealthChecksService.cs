/*
 * Runs the injected health checks, limited to the permission types that apply to the current token
 * and tenant. CreateWhitelistAsync builds that set from token info, tenant settings, geofences and
 * group membership. CheckAllAsync and CheckAllIsEnabledAsync each rebuild the set and run the
 * matching checks concurrently. RequestAsync finds a check by type without consulting the set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Core.Features.Geofences.Services;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Features.Tenant.Services;
using App.Core.Features.Tokens.Extensions;
using App.Core.Features.Tokens.Services;

namespace App.Core.Features.HealthChecks.Services;

public sealed class HealthChecksService
{
    private readonly GeofencesService _geofencesService;
    private readonly GroupMembersService _groupMembersService;
    /// <summary>
    /// Keyed by each check's own PermissionType; ToDictionary throws if two injected checks report
    /// the same type.
    /// </summary>
    private readonly Dictionary<PermissionType, IHealthCheck> _healthChecks;
    private readonly TenantService _tenantService;
    private readonly TokenService _tokenService;

    public HealthChecksService(
        IEnumerable<IHealthCheck> healthChecks,
        GeofencesService geofencesService,
        GroupMembersService groupMembersService,
        TenantService tenantService,
        TokenService tokenService)
    {
        _healthChecks = healthChecks.ToDictionary(healthCheck => healthCheck.PermissionType);
        _geofencesService = geofencesService;
        _groupMembersService = groupMembersService;
        _tenantService = tenantService;
        _tokenService = tokenService;
    }

    public async Task<IEnumerable<PermissionDataModel>> CheckAllAsync()
    {
        var whitelist = await CreateWhitelistAsync().ConfigureAwait(false);

        // Filtering walks the registered checks, so a whitelisted type with no check is skipped;
        // results come back in dictionary enumeration order.
        return await Task.WhenAll(_healthChecks
                .Where(permission => whitelist.Contains(permission.Key))
                .Select(permission => permission.Value.CheckAsync()))
            .ConfigureAwait(false);
    }

    public async Task<Dictionary<string, bool>> CheckAllIsEnabledAsync()
    {
        var whitelist = await CreateWhitelistAsync().ConfigureAwait(false);

        // Keys use the "G" enum format, so PermissionType.Microphone becomes "Microphone"; ToList
        // starts every IsEnabledAsync call before WhenAll awaits them.
        return (await Task.WhenAll(_healthChecks
                .Where(permission => whitelist.Contains(permission.Key))
                .Select(async healthCheck => (healthCheck.Key, IsEnabled: await healthCheck.Value.IsEnabledAsync()
                    .ConfigureAwait(false)))
                .ToList())
                .ConfigureAwait(false))
            .ToDictionary(healthCheck => healthCheck.Key.ToString("G"), healthCheck => healthCheck.IsEnabled);
    }

    public async Task<bool> RequestAsync(PermissionType permissionType)
    {
        // Not filtered by the whitelist; a type with no registered check returns false.
        if (_healthChecks.TryGetValue(permissionType, out var healthCheck))
        {
            return await healthCheck.RequestAsync().ConfigureAwait(false);
        }

        return false;
    }

    /// <summary>
    /// Example: a member whose tenant lists "PushToTalk", who has geofences and one group with
    /// push-to-talk enabled, gets the six base types, the eight member types, both location types
    /// and Microphone.
    /// </summary>
    private async Task<HashSet<PermissionType>> CreateWhitelistAsync()
    {
        var tokenInfo = await _tokenService.TokenInfoAsync().ConfigureAwait(false);
        // Fetched up front even when neither branch below reads it.
        var tenantSettings = await _tenantService.SettingsAsync().ConfigureAwait(false);
        var whiteList = new HashSet<PermissionType>
        {
            PermissionType.NetworkBasic,
            PermissionType.NetworkDataSaverCellular,
            PermissionType.NetworkDataSaverWifi,
            PermissionType.MinimalAppVersion,
            PermissionType.RecommendedAppVersion,
            PermissionType.BackgroundService
        };

        // A MemberId above 0 marks a member token; 0 or a negative value skips every member-only
        // type.
        if (tokenInfo.MemberId > 0)
        {
            whiteList.Add(PermissionType.BatteryOptimization);
            whiteList.Add(PermissionType.CriticalAlerts);
            whiteList.Add(PermissionType.LowPowerMode);
            whiteList.Add(PermissionType.NotificationBasic);
            whiteList.Add(PermissionType.NotificationChannel);
            whiteList.Add(PermissionType.NotificationBanners);
            whiteList.Add(PermissionType.NotificationCenter);
            whiteList.Add(PermissionType.NotificationLockScreen);

            var geofences = await _geofencesService.GetAsync().ConfigureAwait(false);

            // Null content or an empty list leaves location off, because the lifted comparison is
            // false for null.
            if (geofences.Content?.Items.Count > 0)
            {
                whiteList.Add(PermissionType.LocationBasic);
                whiteList.Add(PermissionType.LocationSystem);
            }

            if (tenantSettings.Content?.Modules.Contains("PushToTalk") ?? false)
            {
                var groupMembers = (await _groupMembersService.GetAsync(tokenInfo.MemberId).ConfigureAwait(false))
                    .Content;

                // A null member list counts as having no push-to-talk group.
                if (groupMembers?.Any(gm => gm.GroupInstance.PushToTalkEnabled) == true)
                {
                    whiteList.Add(PermissionType.Microphone);
                }
            }
        }

        // User tokens can add location through the "IncidentLocation" module; if the member branch
        // already added it, the HashSet ignores the duplicate.
        if (tokenInfo.UserId > 0)
        {
            if (tenantSettings.Content?.Modules.Contains("IncidentLocation") ?? false)
            {
                whiteList.Add(PermissionType.LocationBasic);
                whiteList.Add(PermissionType.LocationSystem);
            }
        }

        return whiteList;
    }
}
