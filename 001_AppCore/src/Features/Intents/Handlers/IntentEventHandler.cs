/*
 * Answers the "intent.getAsync" event by draining the IntentService queue and returning the
 * pending intents.
 */
using System.Text.Json.Nodes;
using App.Core.Features.Intents.Services;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Features.Intents.Handlers;

internal sealed class IntentEventHandler : IEventHandler
{
    private readonly IntentService _intentService;

    public IntentEventHandler(IntentService intentService)
    {
        _intentService = intentService;
    }

    public Task<object?> EventAsync(string name, JsonNode node)
    {
        // Any other name yields null rather than a task.
        return name switch
        {
            "intent.getAsync" => GetAsync().AsEvent(),
            _ => null
        };
    }

    private Task<IEnumerable<IntentEvent>> GetAsync()
    {
        // Get runs synchronously, so its list is wrapped in an already completed task.
        return Task.FromResult(_intentService.Get());
    }
}
