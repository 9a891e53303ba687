// Stand-in: java.lang.String and CharSequence as the app meets them (task results, prompt errors).
namespace Java.Lang;

public interface ICharSequence : Android.Runtime.IJavaObject
{
}

public sealed class String : Object, ICharSequence
{
    private readonly string _value;

    public String(string value)
    {
        _value = value;
    }

    public override string ToString() => _value;
}
