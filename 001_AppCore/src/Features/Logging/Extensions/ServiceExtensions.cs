/*
 * Reads the newest log entries through a ring buffer, and sends a non-routine entry to analytics
 * together with the info entries that led up to it.
 */
using App.Core.Features.Logging.Interfaces;
using App.Core.Features.Logging.Services;

namespace App.Core.Features.Logging.Extensions;

public static class ServiceExtensions
{
    public static async Task<IEnumerable<LoggerEvent>> ReadReverseAsync(
        this LoggerService.LoggerServiceAccessor accessor, int maximum)
    {
        var count = 0;
        var cache = new LoggerEvent[maximum];

        await foreach (var @event in accessor.ReadAsync().ConfigureAwait(false))
        {
            cache[count % maximum] = @event;
            count++;
        }

        // Rotates the wrapped buffer back to oldest first, then reverses it. For example, with
        // maximum 3 and five events the cache is [e4,e5,e3] and count % 3 is 2, giving [e3,e4,e5]
        // and then [e5,e4,e3].
        return count < maximum
            ? cache.Take(count).Reverse()
            : cache.Skip(count % maximum).Concat(cache.Take(count % maximum)).Reverse();
    }

    public static async Task TrackWithRelatedEvents(
        this LoggerService.LoggerServiceAccessor accessor, IAnalyticsProvider analyticsProvider, LoggerEvent @event)
    {
        var events = await accessor.ReadReverseAsync(20).ConfigureAwait(false);
        // Skips the newest entry, stops at the first entry above info level, and keeps up to 10
        // info entries, put back in oldest-first order.
        var relatedEvents = events
            .Skip(1)
            .TakeWhile(x => x.Level is "debug" or "info")
            .Where(x => x.Level == "info")
            .Take(10)
            .Reverse();

        foreach (var relatedEvent in relatedEvents)
        {
            analyticsProvider.TrackEvent(relatedEvent);
        }

        analyticsProvider.TrackEvent(@event);
    }
}
