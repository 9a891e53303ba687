// Stand-in: Android.Views: views laid out by their window (sizes in pixels), the tree observer with
// its global-layout and pre-draw listeners, posting to the UI thread, and key events.
using Android.Content;
using StandIn;

namespace Android.Views;

public class ContextThemeWrapper : ContextWrapper
{
}

public class View : Java.Lang.Object
{
    private ViewTreeObserver? _detachedObserver;

    /// <summary>
    /// The context is ignored in this stub; an Android view keeps it as its Context.
    /// </summary>
    public View(Context? context)
    {
    }

    public int Id { get; set; } = -1;

    public int Width { get; internal set; }

    public int Height { get; internal set; }

    public ViewGroup.LayoutParams? LayoutParameters { get; set; }

    public OverScrollMode OverScrollMode { get; set; }

    public bool HorizontalScrollBarEnabled { get; set; } = true;

    public bool VerticalScrollBarEnabled { get; set; } = true;

    internal ViewGroup? Parent { get; set; }

    internal Window? AttachedWindow { get; set; }

    /// <summary>The window's observer once the view is attached, as on Android; its own before.</summary>
    public ViewTreeObserver? ViewTreeObserver => Root.AttachedWindow?.Observer ?? (_detachedObserver ??= new ViewTreeObserver());

    private View Root => Parent?.Root ?? this;

    /// <summary>Runs the action on the UI thread.</summary>
    public bool Post(Action action)
    {
        // This goes straight to the UI thread even when the view is not attached, whereas Android
        // holds such actions until the view is attached.
        Device.Ui.Post(action);
        return true;
    }

    /// <summary>Asks for a new layout pass of the window.</summary>
    public void RequestLayout() => Root.AttachedWindow?.RequestLayout();

    public virtual View? FindViewById(int id) => Id == id ? this : null;

    public T? FindViewById<T>(int id) where T : View => FindViewById(id) as T;
}

public class ViewGroup : View
{
    private readonly List<View> _children = [];

    public ViewGroup(Context? context) : base(context)
    {
    }

    internal IReadOnlyList<View> Children => _children;

    public void AddView(View child)
    {
        // This stub adds a child that already has a parent again, whereas Android's AddView throws
        // IllegalStateException in that case.
        child.Parent = this;
        _children.Add(child);
        RequestLayout();
    }

    public override View? FindViewById(int id) => base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v is not null);

    public class LayoutParams : Java.Lang.Object
    {
        public const int MatchParent = -1;
        public const int WrapContent = -2;

        public LayoutParams(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}

public sealed class ViewTreeObserver : Java.Lang.Object
{
    private readonly List<IOnGlobalLayoutListener> _globalLayout = [];
    private readonly List<IOnPreDrawListener> _preDraw = [];

    public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener? listener)
    {
        if (listener is not null) lock (_globalLayout) _globalLayout.Add(listener);
    }

    public void AddOnPreDrawListener(IOnPreDrawListener? listener)
    {
        if (listener is not null) lock (_preDraw) _preDraw.Add(listener);
    }

    public void RemoveOnPreDrawListener(IOnPreDrawListener? victim)
    {
        if (victim is not null) lock (_preDraw) _preDraw.Remove(victim);
    }

    internal void DispatchOnGlobalLayout()
    {
        IOnGlobalLayoutListener[] listeners;
        lock (_globalLayout) listeners = _globalLayout.ToArray();
        foreach (var listener in listeners)
        {
            listener.OnGlobalLayout();
        }
    }

    /// <summary>False when a listener cancels the draw.</summary>
    internal bool DispatchOnPreDraw()
    {
        IOnPreDrawListener[] listeners;
        lock (_preDraw) listeners = _preDraw.ToArray();
        var draw = true;
        foreach (var listener in listeners)
        {
            draw &= listener.OnPreDraw();
        }
        return draw;
    }

    public interface IOnGlobalLayoutListener : Runtime.IJavaObject
    {
        void OnGlobalLayout();
    }

    public interface IOnPreDrawListener : Runtime.IJavaObject
    {
        bool OnPreDraw();
    }
}

public enum OverScrollMode
{
    Never = 2,
}

public enum KeyEventActions
{
    Down = 0,
}

public enum Keycode
{
    Back = 4,
}

public class KeyEvent : Java.Lang.Object
{
    public KeyEvent(KeyEventActions action, Keycode code)
    {
        Action = action;
        KeyCode = code;
    }

    public KeyEventActions Action { get; }

    public Keycode KeyCode { get; }
}
