/*
 * Routes an event to one handler: each handler is asked in registration order, and the first that
 * returns a task, not null, takes the event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Utilities.Events;

public sealed class WebViewEventDispatcher
{
    private readonly List<IEventHandler> _eventHandlers;

    public WebViewEventDispatcher(IEnumerable<IEventHandler> eventHandlers)
    {
        _eventHandlers = [.. eventHandlers];
    }

    public async Task<object?> DispatchAsync(WebViewEvent @event)
    {
        // ToList calls EventAsync on every handler, even after one has returned a task; only the
        // first non-null task is awaited, and none gives null.
        var eventTask = _eventHandlers.Select(handler => handler.EventAsync(@event.Name, @event.Value)).ToList().FirstOrDefault(task => task != null);
        return eventTask != null ? await eventTask.ConfigureAwait(continueOnCapturedContext: false) : null;
    }
}
