// Stand-in of the app's backend API: reads the bearer JWT that each API request carries.
using System.Buffers.Text;
using System.Text.Json;

namespace Server;

/// <summary>
/// The claims the server checks: header.payload.signature, with a base64url JSON payload holding
/// "userId", "memberId" (absent for a plain user) and "exp" (unix seconds). The signature is not checked.
/// </summary>
public sealed record BearerToken(int UserId, int MemberId, long Expires)
{
    /// <summary>The token of an "Authorization: Bearer ..." header, or null when it has none that parses.</summary>
    public static BearerToken? FromHeader(string? authorization)
    {
        const string scheme = "Bearer ";

        if (authorization is null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var parts = authorization[scheme.Length..].Trim().Split('.');

        if (parts.Length != 3)
        {
            return null;
        }

        try
        {
            using var payload = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1]));
            var claims = payload.RootElement;
            var memberId = 0;

            if (claims.ValueKind != JsonValueKind.Object
                || !claims.TryGetProperty("userId", out var userIdClaim) || !userIdClaim.TryGetInt32(out var userId)
                || !claims.TryGetProperty("exp", out var expClaim) || !expClaim.TryGetInt64(out var expires)
                || (claims.TryGetProperty("memberId", out var memberIdClaim) && !memberIdClaim.TryGetInt32(out memberId)))
            {
                return null;
            }

            return new BearerToken(userId, memberId, expires);
        }
        catch (Exception e) when (e is FormatException or JsonException or InvalidOperationException)
        {
            return null;
        }
    }

    public bool IsExpired => DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= Expires;
}
