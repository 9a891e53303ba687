using System.Collections.Concurrent;

namespace App.Core.Utilities.Apis.Services;

/// <summary>
/// Shares one result per key for a few seconds, so the checks and updates of one pass ask the
/// server once.
/// </summary>
public sealed class CacheService
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(5);

    private readonly ConcurrentDictionary<string, CacheItem> _items = new();
    private readonly object _syncRoot = new();

    /// <summary>
    /// The task itself is shared, so callers that come while the first request runs wait for the
    /// same answer.
    /// </summary>
    public Task<T> CacheAsync<T>(string key, Func<Task<T>> handlerAsync)
    {
        lock (_syncRoot)
        {
            if (_items.TryGetValue(key, out var item) && item.Expires > DateTimeOffset.Now && item.Task is Task<T> cached)
            {
                return cached;
            }

            var task = handlerAsync();

            _items[key] = new CacheItem(task, DateTimeOffset.Now.Add(Lifetime));

            return task;
        }
    }

    private sealed record CacheItem(Task Task, DateTimeOffset Expires);
}
