using System.Text;
using System.Text.Json;
using App.Core.Features.Data.Interfaces;
using App.Core.Features.Tokens.Apis;
using App.Core.Features.Tokens.Apis.Models;
using App.Core.Utilities.Apis.Extensions;
using App.Core.Utilities.Apis.Providers;

namespace App.Core.Features.Tokens.Services;

/// <summary>
/// Keeps the session token in storage under "token" and reads who it names from its own claims.
/// </summary>
public sealed class TokenService
{
    private readonly IStorageProvider _storageProvider;
    private readonly ITokenApi _tokenApi;

    public TokenService(HttpProvider httpProvider, IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider;
        _tokenApi = httpProvider.For<ITokenApi>();
    }

    public Task<string> GetAsync()
    {
        return Task.FromResult(_storageProvider.Get("token"));
    }

    /// <summary>
    /// An empty token ends the session.
    /// </summary>
    public void Set(string token)
    {
        _storageProvider.Set("token", token);
    }

    /// <summary>
    /// Reads "userId" and "memberId" from the JWT payload without checking its signature or expiry,
    /// so an expired session still knows its member. An empty or unreadable token gives 0 and 0.
    /// </summary>
    public async Task<TokenInfo> TokenInfoAsync()
    {
        var token = await GetAsync().ConfigureAwait(false);
        var parts = token?.Split('.') ?? [];

        if (parts.Length < 2)
        {
            return new TokenInfo();
        }

        try
        {
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            var json = Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '='));

            using var document = JsonDocument.Parse(json);

            if (document.RootElement.ValueKind is not JsonValueKind.Object)
            {
                return new TokenInfo();
            }

            return new TokenInfo
            {
                MemberId = ReadClaim(document.RootElement, "memberId"),
                UserId = ReadClaim(document.RootElement, "userId")
            };
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return new TokenInfo();
        }
    }

    /// <summary>
    /// Null when the server gives no status, for example when it cannot be reached.
    /// </summary>
    public async Task<TokenStatusViewModel?> ValidateAsync()
    {
        var response = await _tokenApi.ValidateAsync().OrDefault().ConfigureAwait(false);

        return response.Content;
    }

    private static int ReadClaim(JsonElement payload, string name)
    {
        return payload.TryGetProperty(name, out var claim) && claim.ValueKind is JsonValueKind.Number && claim.TryGetInt32(out var value)
            ? value
            : 0;
    }
}
