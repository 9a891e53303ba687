// Stand-in of the app's backend API: what the app PUTs and PATCHes, kept in memory while the server runs.
using System.Collections.Concurrent;
using System.Text.Json;

namespace Server;

public sealed class ServerMemory
{
    /// <summary>Device records by registration id (by "user:USERID/MEMBERID" when the record has none).</summary>
    public ConcurrentDictionary<string, JsonElement> Devices { get; } = new();

    /// <summary>Each PATCH GroupMembers body as it came, in order, with the member id of its sender.</summary>
    public ConcurrentQueue<(int MemberId, List<AvailabilityPatch> Patches)> Patches { get; } = new();
}

/// <summary>One item of a PATCH GroupMembers body.</summary>
public sealed record AvailabilityPatch(bool Available, int Id, string? Reason);
