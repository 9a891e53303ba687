// Stand-in of the app's backend API: what it serves, read from data.json (or the file given with --data).
using System.Text.Json;

namespace Server;

/// <summary>
/// The whole data file: the app versions and the tenants with their settings, geofences and users.
/// </summary>
public sealed record ServerData(AppVersions AppVersions, List<Tenant> Tenants)
{
    public static ServerData Load(string path)
    {
        using var stream = File.OpenRead(path);
        return JsonSerializer.Deserialize<ServerData>(stream, JsonSerializerOptions.Web)
            ?? throw new InvalidDataException($"{path} holds no data");
    }

    /// <summary>
    /// The user with this user id and member id (0 for a plain user), with the tenant it belongs to.
    /// </summary>
    public (Tenant Tenant, User User)? FindUser(int userId, int memberId)
    {
        foreach (var tenant in Tenants)
        {
            foreach (var user in tenant.Users)
            {
                if (user.UserId == userId && user.MemberId == memberId)
                {
                    return (tenant, user);
                }
            }
        }

        return null;
    }
}

/// <summary>The answer of GET Token/Validate.</summary>
public sealed record AppVersions(string MinimalAppVersion, string RecommendedAppVersion);

public sealed record Tenant(int Id, string Name, TenantSettings Settings, List<Geofence> Geofences, List<User> Users);

/// <summary>The answer of GET Tenants/Settings.</summary>
public sealed record TenantSettings(TenantAppSettings App, List<string> Modules);

public sealed record TenantAppSettings(bool ForceBiometrics);

public sealed record Geofence(int Id, double Latitude, double Longitude, float Radius, string Remark);

/// <summary>A user of a tenant; MemberId is 0 for a plain user.</summary>
public sealed record User(int UserId, int MemberId, string Name, List<GroupMember> GroupMembers);

/// <summary>One group membership, as GET GroupMembers/{memberId} lists them.</summary>
public sealed record GroupMember(GroupInstance GroupInstance);

public sealed record GroupInstance(int Id, string Name, bool PushToTalkEnabled);
