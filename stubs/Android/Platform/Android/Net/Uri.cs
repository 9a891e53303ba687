// Stand-in: Android.Net: Uri parsed as Android parses it (scheme, authority/host, decoded path; an
// opaque URI such as mailto: or geo: has no path), and the connectivity manager whose data-saver
// state is the device's `datasaver` switch.
using Android.Content;
using StandIn;

namespace Android.Net;

public sealed class Uri : Java.Lang.Object, OS.IParcelable
{
    private readonly string _text;

    private Uri(string text)
    {
        _text = text;
        var colon = text.IndexOf(':');
        if (colon > 0 && text[..colon].All(c => char.IsAsciiLetterOrDigit(c) || c is '+' or '-' or '.') && char.IsAsciiLetter(text[0]))
        {
            Scheme = text[..colon];
        }
        var rest = Scheme is null ? text : text[(colon + 1)..];
        var fragment = rest.IndexOf('#');
        if (fragment >= 0)
        {
            rest = rest[..fragment];
        }
        if (Scheme is not null && !rest.StartsWith('/'))
        {
            return;
        }
        var query = rest.IndexOf('?');
        if (query >= 0)
        {
            rest = rest[..query];
        }
        if (rest.StartsWith("//", StringComparison.Ordinal))
        {
            var end = rest.IndexOf('/', 2);
            var authority = end < 0 ? rest[2..] : rest[2..end];
            rest = end < 0 ? string.Empty : rest[end..];
            var at = authority.LastIndexOf('@');
            var host = at < 0 ? authority : authority[(at + 1)..];
            var port = host.LastIndexOf(':');
            // The host is lower-cased in this stub, unlike Android's Uri, which returns the host
            // as written in the text and does no normalization.
            Host = (port < 0 ? host : host[..port]).ToLowerInvariant();
        }
        Path = System.Uri.UnescapeDataString(rest);
    }

    public string? Scheme { get; }

    public string? Host { get; }

    public string? Path { get; }

    public static Uri Parse(string uriString) => new(uriString);

    public override string ToString() => _text;
}

public sealed class ConnectivityManager : Java.Lang.Object
{
    internal static readonly ConnectivityManager Instance = new();

    private ConnectivityManager()
    {
    }

    public static ConnectivityManager? FromContext(Context context) =>
        context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;

    /// <summary>Data saver on: background data of the app is restricted.</summary>
    public RestrictBackgroundStatus RestrictBackgroundStatus =>
        Device.Is("datasaver") ? RestrictBackgroundStatus.Enabled : RestrictBackgroundStatus.Disabled;
}

public enum RestrictBackgroundStatus
{
    Disabled = 1,
    Whitelisted = 2,
    Enabled = 3,
}
