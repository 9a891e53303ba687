using App.Core.Features.Tokens.Services;

namespace App.Core.Features.Tokens.Extensions;

public static class TokenExtensions
{
    /// <summary>
    /// A session is a member's when its token names a member id above 0.
    /// </summary>
    public static async Task<bool> IsMemberAsync(this TokenService tokenService)
    {
        var tokenInfo = await tokenService.TokenInfoAsync().ConfigureAwait(false);

        return tokenInfo.MemberId > 0;
    }
}
