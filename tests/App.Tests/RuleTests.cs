/*
 * Tests rules in core services that depend on stored state and server answers: the biometrics
 * policy, which permission checks the health checks service enables for a session, how tokens are
 * read, and version comparison. The server tests set a base URL and a token in Storage before
 * building services over HttpProvider. Server.Answer maps "METHOD path" keys to a status and JSON
 * body, and anything unmatched gets 404.
 */
using System.Text.Json;
using App.Core.Features.Biometrics.Services;
using App.Core.Features.Geofences.Services;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Services;
using App.Core.Features.Tenant.Apis.Models;
using App.Core.Features.Tenant.Services;
using App.Core.Features.Tokens.Extensions;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Apis.Providers;
using App.Core.Utilities.Apis.Services;
using App.Core.Utilities.Versioning;
using static App.Core.Features.HealthChecks.PermissionType;

namespace App.Tests;

public sealed class RuleTests
{
    [Theory]
    [InlineData("True", true, false)]
    [InlineData("True", null, false)]
    [InlineData("False", true, true)]
    public void BiometricsPolicyFlipsOnlyOnAChange(string stored, bool? force, bool flips)
    {
        var (storage, events) = (new Storage(), new Events());
        storage.Set("Biometrics", stored);
        // The second row passes null settings, which must change nothing and send no event.
        var settings = force is null ? null : new TenantSettingsViewModel { App = { ForceBiometrics = force.Value } };

        new BiometricsService(events, storage).UpdateWith(settings!);

        // A biometrics event is sent and the stored string changes only when the forced value
        // differs. Stored True with force true stays put, while stored False with force true flips
        // once.
        Assert.Equal(flips ? 1 : 0, events.Sent.Count(e => e.Name == "biometrics"));
        Assert.Equal(flips, storage.Get("Biometrics") != stored);
    }

    /// <summary>
    /// Permission types grouped by the condition that turns them on. The empty-key group is added
    /// to every row's expected list.
    /// </summary>
    private static readonly Dictionary<string, PermissionType[]> Groups = new()
    {
        [""] = [NetworkBasic, NetworkDataSaverCellular, NetworkDataSaverWifi, MinimalAppVersion, RecommendedAppVersion, BackgroundService],
        ["member"] = [BatteryOptimization, CriticalAlerts, LowPowerMode, NotificationBasic, NotificationChannel, NotificationBanners, NotificationCenter, NotificationLockScreen],
        ["location"] = [LocationBasic, LocationSystem],
        ["mic"] = [Microphone]
    };

    /// <summary>
    /// As the rows expect it: with no user nothing beyond the base group is enabled. A signed-in
    /// user gets location when there is at least one geofence. A member adds the member group, and
    /// mic needs both the PushToTalk module and a group with push-to-talk enabled.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 1, "PushToTalk,IncidentLocation", true, "")]
    [InlineData(5, 0, 1, "IncidentLocation", true, "location")]
    [InlineData(5, 7, 1, "PushToTalk", true, "member,location,mic")]
    [InlineData(5, 7, 0, "PushToTalk", false, "member")]
    [InlineData(5, 7, 0, "", true, "member")]
    public async Task HealthCheckWhitelistFollowsTheSession(int userId, int memberId, int geofences, string modules, bool pushToTalk, string expected)
    {
        using var server = new Server();
        server.Answer = key => key switch
        {
            "GET /api/v1/Tenants/Settings" => (200, JsonSerializer.Serialize(new { app = new { }, modules = modules.Split(',', StringSplitOptions.RemoveEmptyEntries) })),
            "GET /api/v1/Geofences" => (200, JsonSerializer.Serialize(new { items = Enumerable.Range(1, geofences).Select(id => new { id, radius = 100 }) })),
            _ when key == $"GET /api/v1/GroupMembers/{memberId}" => (200, JsonSerializer.Serialize(new[] { new { groupInstance = new { pushToTalkEnabled = pushToTalk } } })),
            _ => (404, "")
        };
        var storage = new Storage();
        storage.Set("baseUrl", server.Url);
        // An empty token stands for no session. Otherwise the token carries the row's user and
        // member ids.
        storage.Set("token", userId > 0 ? Jwt.For(new { userId, memberId }) : "");

        var checks = await HealthChecksFor(storage).CheckAllIsEnabledAsync();

        // For the third row, the base, member, location and mic groups are flattened to names and
        // compared, unordered, with the keys of the result.
        var want = expected.Split(",", StringSplitOptions.RemoveEmptyEntries).Prepend("").SelectMany(group => Groups[group]).Select(type => type.ToString());
        Assert.Equal(want.Order(), checks.Keys.Order());
    }

    [Fact]
    public async Task MicrophoneFollowsTheGroupsOfTheMemberSignedIn()
    {
        using var server = new Server();
        server.Answer = key => key switch
        {
            "GET /api/v1/Tenants/Settings" => (200, JsonSerializer.Serialize(new { app = new { }, modules = new[] { "PushToTalk" } })),
            _ when key.StartsWith("GET /api/v1/GroupMembers/") => (200, JsonSerializer.Serialize(new[] { new { groupInstance = new { pushToTalkEnabled = key.EndsWith("/7") } } })),
            _ => (404, "")
        };
        var storage = new Storage();
        storage.Set("baseUrl", server.Url);
        var service = HealthChecksFor(storage);

        foreach (var (memberId, microphone) in new[] { (7, true), (8, false) }) // one after the other, within the cache's lifetime
        {
            storage.Set("token", Jwt.For(new { userId = 5, memberId }));
            // The service and its cache are reused, so the test requires Microphone to drop for
            // member 8 even though member 7's answer was fetched first.
            Assert.Equal(microphone, (await service.CheckAllIsEnabledAsync()).ContainsKey("Microphone"));
        }
    }

    /// <summary>The health checks service as the app joins it, every check enabled, over one shared cache.</summary>
    private static HealthChecksService HealthChecksFor(Storage storage)
    {
        var (http, cache) = (new HttpProvider(storage), new CacheService());
        // One Check per PermissionType value, so the keys of the result show which types the
        // service enabled.
        return new HealthChecksService(Enum.GetValues<PermissionType>().Select(type => new Check(type)),
            new GeofencesService(http, cache), new GroupMembersService(http, cache), new TenantService(http), new TokenService(http, storage));
    }

    [Theory]
    [InlineData(3, 0)]
    [InlineData(3, 9)]
    public async Task TokenNamesItsUserAndMemberEvenWhenExpired(int userId, int memberId)
    {
        var storage = new Storage();
        var tokens = new TokenService(new HttpProvider(storage), storage);
        // An exp of 1 is one second after the Unix epoch, long past, yet the ids must still be
        // read.
        tokens.Set(Jwt.For(new { userId, memberId, exp = 1 }));

        var info = await tokens.TokenInfoAsync();

        Assert.Equal((userId, memberId), (info.UserId, info.MemberId));
        // IsMemberAsync must be true exactly when the member id is positive.
        Assert.Equal(memberId > 0, await tokens.IsMemberAsync());
    }

    [Theory]
    [InlineData("")]
    [InlineData("a.%%%.b")]
    [InlineData("a.bm90IGpzb24.b")]
    public async Task NoOneForAnEmptyOrUnreadableToken(string token)
    {
        var storage = new Storage();
        var tokens = new TokenService(new HttpProvider(storage), storage);
        tokens.Set(token);

        var info = await tokens.TokenInfoAsync();

        // Each empty or malformed token must read as user 0 and member 0 rather than throw.
        Assert.Equal((0, 0), (info.UserId, info.MemberId));
        Assert.False(await tokens.IsMemberAsync());
    }

    [Theory]
    [InlineData("1.2.3", "1.2.3", true)]
    [InlineData("1.2.3", "1.2.4", false)]
    [InlineData("1.0.0", "", true)]
    [InlineData("1.10.0", "2.0.0", false)]
    [InlineData("1.2", "1.2.0-beta", true)]
    public void VersionComparison(string package, string compare, bool expected)
    {
        // The rows expect: equal versions pass, a lower package fails, an empty comparand is
        // always met, and 1.2 counts as at least 1.2.0-beta.
        Assert.Equal(expected, VersionComparer.GreaterOrEqual(package, compare));
    }
}
