/*
 * Refit client for token endpoints: refresh POSTs a refresh model and validate uses GET, and both
 * return a token status.
 */
using App.Core.Features.Tokens.Apis.Models;
using Refit;

namespace App.Core.Features.Tokens.Apis;

internal interface ITokenApi
{
    [Post("/api/v1/Token/Refresh")]
    Task<IApiResponse<TokenStatusViewModel>> RefreshAsync(TokenRefreshViewModel model);

    [Get("/api/v1/Token/Validate")]
    Task<IApiResponse<TokenStatusViewModel>> ValidateAsync();
}
