/*
 * Watches for the "token.setAsync" event and rechecks the token one second later without holding
 * up the caller. If TokenService then returns no usable token, biometrics is switched off in
 * storage.
 */
using System.Text.Json.Nodes;
using App.Core.Features.Biometrics.Services;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;

namespace App.Core.Features.Biometrics.Handlers;

internal sealed class EventWatchHandler : IEventHandler
{
    private readonly BiometricsService _biometricsService;
    private readonly TokenService _tokenService;
    public EventWatchHandler(BiometricsService biometricsService, TokenService tokenService)
    {
        _biometricsService = biometricsService;
        _tokenService = tokenService;
    }

    public Task<object> EventAsync(string name, JsonNode node)
    {
        return name switch
        {
            "token.setAsync" => CheckToken(),
            _ => null
        };
    }

    /// <summary>
    /// Starts the check without awaiting it and returns null at once, so this handler gives the
    /// event no result.
    /// </summary>
    private Task<object> CheckToken()
    {
        OnTokenAsync().Track();

        return null;
    }

    private async Task OnTokenAsync()
    {
        await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);

        var accessToken = await _tokenService.GetAsync().ConfigureAwait(false);

        // A null, empty or whitespace-only token counts as missing.
        if (!string.IsNullOrWhiteSpace(accessToken))
        {
            return;
        }

        _biometricsService.IsEnabled = false;
    }
}
