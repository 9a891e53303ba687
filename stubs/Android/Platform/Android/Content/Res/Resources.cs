// Stand-in: Android.Content.Res: the device's resources (display metrics) and the app's assets,
// read from the Assets/ folder beside the app assembly.
using Android.Util;

namespace Android.Content.Res;

public class Resources : Java.Lang.Object
{
    internal static readonly Resources System = new();

    /// <summary>The screen: 1080 x 2400 pixels at density 2.75.</summary>
    public DisplayMetrics? DisplayMetrics => DisplayMetrics.Screen();

    public class NotFoundException : Util.AndroidException
    {
        public NotFoundException(string? name) : base(name)
        {
        }
    }
}

public sealed class AssetManager : Java.Lang.Object
{
    private readonly string _folder;

    internal AssetManager(string folder)
    {
        _folder = folder;
    }

    /// <summary>Opens an asset by its path inside Assets/; a missing one throws Java.IO.FileNotFoundException.</summary>
    public Stream Open(string fileName)
    {
        return File.OpenRead(Find(fileName) ?? throw new Java.IO.FileNotFoundException(fileName));
    }

    /// <summary>The path of an asset, null when missing.</summary>
    internal string? Find(string fileName)
    {
        var path = Path.Combine(_folder, fileName);
        return File.Exists(path) ? path : null;
    }
}
