// Stand-in: Android.Util: the screen's display metrics (1080 x 2400 pixels at density 2.75, as the
// emulator's phone profile), Base64 with Android's flags, and AndroidException.
namespace Android.Util;

public class DisplayMetrics : Java.Lang.Object
{
    public float Density { get; set; }

    public int WidthPixels { get; set; }

    public int HeightPixels { get; set; }

    internal static DisplayMetrics Screen() => new() { Density = 2.75f, WidthPixels = 1080, HeightPixels = 2400 };

    public void SetTo(DisplayMetrics? o)
    {
        if (o is null)
        {
            return;
        }
        Density = o.Density;
        WidthPixels = o.WidthPixels;
        HeightPixels = o.HeightPixels;
    }
}

[Flags]
public enum Base64Flags
{
    NoPadding = 1,
    NoWrap = 2,
}

public static class Base64
{
    /// <summary>Base64 of the bytes; without NoWrap a line break ends every 76 characters and the text, as Android does.</summary>
    public static string? EncodeToString(byte[]? input, Base64Flags flags)
    {
        if (input is null)
        {
            return null;
        }
        var text = Convert.ToBase64String(input);
        if (flags.HasFlag(Base64Flags.NoPadding))
        {
            text = text.TrimEnd('=');
        }
        if (!flags.HasFlag(Base64Flags.NoWrap))
        {
            text = string.Concat(text.Chunk(76).Select(line => new string(line) + "\n"));
        }
        return text;
    }
}

public class AndroidException : Java.Lang.Exception
{
    public AndroidException(string? message) : base(message)
    {
    }
}
