// Stand-in: Java.Lang.Object, the managed peer of a Java object, for the app (002) and the binding
// (003). A peer's Handle names its entry in the device's handle table (StandIn.JavaVm); GetObject
// finds the peer of a handle, or wraps the handle in the requested type (an abstract type gets its
// "...Invoker"), as the runtime does.
using System.Reflection;
using Android.Runtime;
using Java.Interop;
using StandIn;

namespace Java.Lang;

public class Object : IJavaObject, IDisposable
{
    private static readonly JniPeerMembers ObjectMembers = new XAPeerMembers("java/lang/Object", typeof(Object));
    private IntPtr _handle;

    public Object()
    {
    }

    public Object(IntPtr handle, JniHandleOwnership transfer)
    {
        _handle = handle;
    }

    /// <summary>The JNI handle: a peer made in managed code gets one on first use.</summary>
    public IntPtr Handle
    {
        get
        {
            if (_handle == IntPtr.Zero)
            {
                lock (this)
                {
                    if (_handle == IntPtr.Zero)
                    {
                        _handle = JavaVm.NewRef(this);
                    }
                }
            }
            return _handle;
        }
    }

    public virtual JniPeerMembers JniPeerMembers => ObjectMembers;

    protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;

    protected virtual Type ThresholdType => JniPeerMembers.ManagedPeerType;

    /// <summary>The device-side object this peer stands for (itself when made in managed code).</summary>
    internal object? Target => _handle == IntPtr.Zero ? this : JavaVm.Target(_handle) ?? this;

    public static T? GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
    {
        var target = JavaVm.Target(handle);
        if (target is null)
        {
            return null;
        }
        if (target is T peer)
        {
            // The peer is the object itself: a transferred local reference is no longer needed.
            if (transfer == JniHandleOwnership.TransferLocalRef && (peer as Object)?._handle != handle)
            {
                JavaVm.DeleteRef(handle);
            }
            return peer;
        }
        var type = typeof(T);
        if (type.IsAbstract || type.IsInterface)
        {
            type = type.Assembly.GetType(type.FullName + "Invoker")
                   ?? throw new InvalidCastException($"No invoker for {typeof(T).FullName}");
        }
        return (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null, [handle, transfer], null)!;
    }

    public static T? GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject =>
        GetObject<T>(handle, transfer);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
