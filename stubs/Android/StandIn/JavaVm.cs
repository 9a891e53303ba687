// Stand-in: the device's side of the JNI boundary (not an Android API). Java objects are kept in a
// handle table; a managed peer's Handle names its entry. Classes that the device itself implements
// (Play services) register static and instance methods by class name and "name.(signature)" id, and
// JniPeerMembers routes generated binding calls to them.
using System.Collections.Concurrent;

namespace StandIn;

public static class JavaVm
{
    private static readonly ConcurrentDictionary<IntPtr, object> Handles = new();
    private static readonly ConcurrentDictionary<string, Func<object?, IntPtr[], object?>> Methods = new(StringComparer.Ordinal);
    private static long _next = 0x1000;

    static JavaVm()
    {
        PlayServices.Register();
    }

    /// <summary>Gives an object a new handle (a local reference).</summary>
    public static IntPtr NewRef(object target)
    {
        var handle = (IntPtr)Interlocked.Increment(ref _next);
        Handles[handle] = target;
        return handle;
    }

    /// <summary>The object a handle names; null for the null handle or a deleted one.</summary>
    public static object? Target(IntPtr handle) =>
        handle != IntPtr.Zero && Handles.TryGetValue(handle, out var target) ? target : null;

    public static void DeleteRef(IntPtr handle) => Handles.TryRemove(handle, out _);

    /// <summary>Registers a device-side method: <paramref name="jniClass"/> as in Register ("a/b/C"),
    /// <paramref name="id"/> as "name.(args)ret". The function gets the target (null when static) and
    /// the arguments as handles or raw values, and returns the result object (null for none).</summary>
    public static void Register(string jniClass, string id, Func<object?, IntPtr[], object?> method) =>
        Methods[jniClass + "#" + id] = method;

    public static object? Invoke(string jniClass, string id, object? target, IntPtr[] args)
    {
        if (!Methods.TryGetValue(jniClass + "#" + id, out var method))
        {
            throw new Java.Lang.NoSuchMethodError($"{jniClass}.{id}");
        }
        return method(target, args);
    }
}
