// Stand-in: Java.Interop's member access, used by 003's generated binding. Static and instance calls
// go by the class name and the "name.(signature)" id to the device's methods (StandIn.JavaVm).
using StandIn;

namespace Java.Interop;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
public sealed class ExportAttribute : Attribute
{
    public ExportAttribute()
    {
    }

    public ExportAttribute(string name)
    {
        Name = name;
    }

    public string? Name { get; }
}

public readonly struct JniObjectReference
{
    public JniObjectReference(IntPtr handle)
    {
        Handle = handle;
    }

    public IntPtr Handle { get; }
}

public readonly struct JniArgumentValue
{
    private readonly IntPtr _value;

    public JniArgumentValue(IntPtr value)
    {
        _value = value;
    }

    internal IntPtr Value => _value;
}

public sealed class JniType
{
    /// <summary>
    /// This stub makes a handle for any name without looking the class up, whereas Java.Interop's
    /// JniType finds the class and throws when it does not exist.
    /// </summary>
    internal JniType(string name)
    {
        Name = name;
        PeerReference = new JniObjectReference(JavaVm.NewRef(this));
    }

    public string Name { get; }

    public JniObjectReference PeerReference { get; }

    public override string ToString() => Name;
}

public class JniPeerMembers
{
    public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
    {
        JniPeerTypeName = jniPeerTypeName;
        ManagedPeerType = managedPeerType;
        JniPeerType = new JniType(jniPeerTypeName);
        StaticMethods = new JniStaticMethods(this);
        InstanceMethods = new JniInstanceMethods(this);
    }

    public string JniPeerTypeName { get; }

    public Type ManagedPeerType { get; }

    public JniType JniPeerType { get; }

    public JniStaticMethods StaticMethods { get; }

    public JniInstanceMethods InstanceMethods { get; }

    internal static unsafe IntPtr[] Arguments(string id, JniArgumentValue* args)
    {
        if (args == null)
        {
            return [];
        }
        var open = id.IndexOf('(');
        var count = CountParameters(id.Substring(open + 1, id.IndexOf(')') - open - 1));
        var values = new IntPtr[count];
        for (var i = 0; i < count; i++)
        {
            values[i] = args[i].Value;
        }
        return values;
    }

    private static int CountParameters(string signature)
    {
        var count = 0;
        for (var i = 0; i < signature.Length; i++)
        {
            while (signature[i] == '[')
            {
                i++;
            }
            if (signature[i] == 'L')
            {
                i = signature.IndexOf(';', i);
            }
            count++;
        }
        return count;
    }

    internal static JniObjectReference Result(object? value) =>
        new(value is null ? IntPtr.Zero : JavaVm.NewRef(value));

    public sealed class JniStaticMethods
    {
        private readonly JniPeerMembers _members;

        internal JniStaticMethods(JniPeerMembers members)
        {
            _members = members;
        }

        /// <summary>
        /// This stub has only object-returning calls, sent by class name and member id to the
        /// device's handlers, whereas Java.Interop's JniStaticMethods also has void and
        /// primitive-returning calls.
        /// </summary>
        public unsafe JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) =>
            Result(JavaVm.Invoke(_members.JniPeerTypeName, encodedMember, null, Arguments(encodedMember, parameters)));
    }

    public sealed class JniInstanceMethods
    {
        private readonly JniPeerMembers _members;

        internal JniInstanceMethods(JniPeerMembers members)
        {
            _members = members;
        }

        public unsafe JniObjectReference InvokeAbstractObjectMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters) =>
            Result(JavaVm.Invoke(_members.JniPeerTypeName, encodedMember, JavaVm.Target(self.Handle), Arguments(encodedMember, parameters)));
    }
}
