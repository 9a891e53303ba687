namespace App.Core.Features.Tokens.Apis.Models;

/// <summary>
/// Body of a token refresh, which the app does not send; it carries nothing.
/// </summary>
public sealed class TokenRefreshViewModel
{
}
