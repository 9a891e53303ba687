// Stand-in: Android.OS.Bundle and IParcelable, the key/value extras that intents and messages carry.
namespace Android.OS;

public interface IParcelable : Runtime.IJavaObject
{
}

public sealed class Bundle : Java.Lang.Object
{
    private readonly Dictionary<string, object?> _values = new(StringComparer.Ordinal);

    public Bundle()
    {
    }

    public Bundle(Bundle? other)
    {
        if (other is not null)
        {
            PutAll(other);
        }
    }

    private object? Get(string? key) => key is not null && _values.TryGetValue(key, out var value) ? value : null;

    public string? GetString(string? key) => Get(key) as string;

    public IParcelable? GetParcelable(string? key) => Get(key) as IParcelable;

    /// <summary>
    /// A null key is stored as the empty string, unlike Android, which keeps null as a key.
    /// </summary>
    public void PutString(string? key, string? value) => _values[key ?? string.Empty] = value;

    public void PutParcelable(string? key, IParcelable? value) => _values[key ?? string.Empty] = value;

    internal void PutAll(Bundle bundle)
    {
        foreach (var (key, value) in bundle._values)
        {
            _values[key] = value;
        }
    }
}

public interface IBinder : Runtime.IJavaObject
{
}
