// Stand-in: Android.Graphics rectangles and insets, as the window metrics give them.
namespace Android.Graphics;

/// <summary>
/// Edges are read-only here; Android's Rect exposes them as mutable fields.
/// </summary>
public sealed class Rect : Java.Lang.Object
{
    public Rect(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public int Left { get; }

    public int Top { get; }

    public int Right { get; }

    public int Bottom { get; }

    public int Width() => Right - Left;

    public int Height() => Bottom - Top;
}

public sealed class Insets : Java.Lang.Object
{
    public static readonly Insets None = new(0, 0, 0, 0);

    private Insets(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public int Left { get; }

    public int Top { get; }

    public int Right { get; }

    public int Bottom { get; }
}
