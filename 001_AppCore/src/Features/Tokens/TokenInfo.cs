namespace App.Core.Features.Tokens;

/// <summary>
/// Who the session token names; 0 stands for none.
/// </summary>
public sealed class TokenInfo
{
    public int MemberId { get; init; }

    public int UserId { get; init; }
}
