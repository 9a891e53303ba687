/*
 * Handles the "azure.getAsync" event by passing the request to the shared AzureService and
 * wrapping its string result with AsEvent.
 */
using System.Text.Json.Nodes;
using App.Core.Features.Azure.Services;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Features.Azure.Handlers;

internal sealed class AzureEventHandler : IEventHandler
{
    private readonly AzureService _azureService;

    public AzureEventHandler(AzureService azureService)
    {
        _azureService = azureService;
    }

    public Task<object> EventAsync(string name, JsonNode node)
    {
        // Event names other than "azure.getAsync" yield null instead of a task.
        return name switch
        {
            "azure.getAsync" => GetAsync().AsEvent(),
            _ => null
        };
    }

    private async Task<string> GetAsync()
    {
        return await _azureService.GetAsync().ConfigureAwait(false);
    }
}
