/*
 * Thread-safe store holding at most one object per type, keyed by the generic type argument rather
 * than the object's runtime type.
 */
using System;
using System.Collections.Concurrent;

namespace App.Core.Utilities.Dependencies.Providers;

public sealed class InstanceProvider
{
    private readonly ConcurrentDictionary<Type, object?> _types = new();

    public T? Get<T>() where T : class
    {
        if (!_types.TryGetValue(typeof(T), out var result))
        {
            return null;
        }
        return result as T;
    }

    public void Remove<T>(T current) where T : class
    {
        // The slot is cleared only if it still holds current, so removing a replaced instance
        // leaves the newer one; a missing key is added as null.
        _types.AddOrUpdate(typeof(T), _ => null, (_, previous) => previous != current ? previous : null);
    }

    public InstanceProvider Set<T>(T instance) where T : class
    {
        _types.AddOrUpdate(typeof(T), _ => instance, (_, _) => instance);
        return this;
    }
}
