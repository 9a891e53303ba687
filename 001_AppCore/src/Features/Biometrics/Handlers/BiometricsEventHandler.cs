/*
 * Handles two biometrics events. The enabled query reads the stored flag from BiometricsService,
 * and the request event is forwarded to the platform IBiometricsProvider, whose status is returned
 * through AsEvent.
 */
using System.Text.Json.Nodes;
using App.Core.Features.Biometrics.Interfaces;
using App.Core.Features.Biometrics.Services;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Features.Biometrics.Handlers;

internal sealed class BiometricsEventHandler : IEventHandler
{
    private readonly IBiometricsProvider _biometricsProvider;
    private readonly BiometricsService _biometricsService;
    public BiometricsEventHandler(IBiometricsProvider biometricsProvider, BiometricsService biometricsService)
    {
        _biometricsProvider = biometricsProvider;
        _biometricsService = biometricsService;
    }

    public Task<object> EventAsync(string name, JsonNode node)
    {
        // Event names other than these two yield null instead of a task.
        return name switch
        {
            "biometrics.isEnabledAsync" => IsEnabledAsync().AsEvent(),
            "biometrics.requestAsync" => RequestAsync().AsEvent(),
            _ => null
        };
    }

    /// <summary>
    /// Nothing to await here: the flag is read from storage at once and wrapped in a completed
    /// task.
    /// </summary>
    private Task<bool> IsEnabledAsync()
    {
        return Task.FromResult(_biometricsService.IsEnabled);
    }

    private async Task<BiometricsStatus> RequestAsync()
    {
        return await _biometricsProvider.RequestAsync().ConfigureAwait(false);
    }
}
