/*
 * Queues intents as named JSON values and sends the web view an "intent" event after each one, and
 * a later Get call drains the queue. The concurrent queue lets Add and Get run on different
 * threads.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Features.Intents.Services;

public sealed class IntentService
{
    private readonly ConcurrentQueue<IntentEvent> _events;
    private readonly IEventService _eventService;

    public IntentService(IEventService eventService)
    {
        _events      = new ConcurrentQueue<IntentEvent>();
        _eventService = eventService;
    }

    public void Add(string name, string value)
    {
        // An empty name drops the intent and sends no notification.
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        var @event = new IntentEvent()
        {
            Name  = name,
            Value = ToJsonNode(value)
        };

        _events.Enqueue(@event);

        _eventService.Send(new WebViewEvent
        {
            Name = "intent"
        });
    }

    public IEnumerable<IntentEvent> Get()
    {
        var events = new List<IntentEvent>();

        // Dequeues until the queue is empty, so each intent is handed out once, oldest first.
        while (_events.TryDequeue(out var @event))
        {
            events.Add(@event);
        }

        return events;
    }

    private static JsonNode ToJsonNode(string value)
    {
        // Empty input and JSON null both become an empty object; invalid JSON makes Parse throw.
        return string.IsNullOrEmpty(value)
            ? new JsonObject()
            : JsonNode.Parse(value) ?? new JsonObject();
    }
}
