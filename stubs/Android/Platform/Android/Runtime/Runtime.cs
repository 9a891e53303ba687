// Stand-in: Android.Runtime, the binding runtime that the app's attributes and 003's generated JNI
// code name. JNIEnv converts strings and peers to handles of the device's handle table (StandIn.JavaVm).
using StandIn;

namespace Android.Runtime;

public interface IJavaObject : IDisposable
{
    IntPtr Handle { get; }
}

public enum JniHandleOwnership
{
    DoNotTransfer = 0,
    TransferLocalRef = 1,
    TransferGlobalRef = 2,
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor
    | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public sealed class RegisterAttribute : Attribute
{
    public RegisterAttribute(string name)
    {
        Name = name;
    }

    public RegisterAttribute(string name, string signature, string connector)
    {
        Name = name;
        Signature = signature;
        Connector = connector;
    }

    public string Name { get; }

    public string? Signature { get; }

    public string? Connector { get; }

    public bool DoNotGenerateAcw { get; set; }
}

[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
public sealed class GeneratedEnumAttribute : Attribute
{
}

public static class JNIEnv
{
    public static IntPtr ToLocalJniHandle(IJavaObject? value) => value is null ? IntPtr.Zero : JavaVm.NewRef(value);

    public static string? GetString(IntPtr value, JniHandleOwnership transfer)
    {
        var target = JavaVm.Target(value);
        if (transfer != JniHandleOwnership.DoNotTransfer)
        {
            JavaVm.DeleteRef(value);
        }
        return target?.ToString();
    }

    public static IntPtr NewString(string? text) => text is null ? IntPtr.Zero : JavaVm.NewRef(new Java.Lang.String(text));

    public static void DeleteLocalRef(IntPtr handle) => JavaVm.DeleteRef(handle);
}

public static class JNINativeWrapper
{
    /// <summary>Wraps a marshal method; here Java and managed code share one process, so it is the delegate itself.</summary>
    public static Delegate CreateDelegate(Delegate dlg) => dlg;
}

/// <summary>The peer members of a bound Java class, named by its JNI class name.</summary>
public class XAPeerMembers : Java.Interop.JniPeerMembers
{
    public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
    {
    }
}
