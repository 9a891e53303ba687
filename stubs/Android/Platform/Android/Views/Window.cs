// Stand-in: Android.Views.Window and the window manager: the activity's window holds its content view
// and lays it out on the screen (1080 x 2400 pixels, less the soft keyboard's height), then calls the
// global-layout listeners when a layout was asked for, then the pre-draw listeners; a cancelled draw
// is tried again while the activity is in front. The first frame drawn (the launch splash screen
// gives way to the page then) prints `screen: first frame drawn`.
using Android.App;
using Android.Graphics;
using Android.Util;
using Android.Views.InputMethods;
using StandIn;

namespace Android.Views;

public class Window : Java.Lang.Object
{
    private readonly Activity _activity;
    private bool _scheduled;
    private bool _layoutRequested;
    private bool _drawn;
    private Timer? _redraw;

    internal Window(Activity activity)
    {
        _activity = activity;
    }

    internal ViewTreeObserver Observer { get; } = new();

    internal View? ContentView { get; private set; }

    public WindowManagerFlags Flags { get; private set; }

    public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

    public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

    internal void SetContentView(View view)
    {
        view.AttachedWindow = this;
        ContentView = view;
        RequestLayout();
    }

    internal View? FindViewById(int id) => ContentView?.FindViewById(id);

    /// <summary>Asks for a layout pass (then the global-layout listeners run) before the next draw.</summary>
    internal void RequestLayout()
    {
        lock (Observer)
        {
            _layoutRequested = true;
        }
        ScheduleTraversal();
    }

    /// <summary>Posts one pass (layout when requested, then draw) to the UI thread, unless one is already waiting.</summary>
    internal void ScheduleTraversal()
    {
        lock (Observer)
        {
            if (_scheduled)
            {
                return;
            }
            _scheduled = true;
        }
        Device.Ui.Post(Traverse);
    }

    private void Traverse()
    {
        bool layout;
        lock (Observer)
        {
            _scheduled = false;
            layout = _layoutRequested;
            _layoutRequested = false;
        }
        if (ContentView is null || _activity.State is ActivityState.Destroyed)
        {
            return;
        }
        if (layout)
        {
            var screen = DisplayMetrics.Screen();
            Layout(ContentView, screen.WidthPixels, screen.HeightPixels - InputMethodManager.KeyboardHeight);
            Observer.DispatchOnGlobalLayout();
        }
        if (Observer.DispatchOnPreDraw())
        {
            if (!_drawn)
            {
                _drawn = true;
                Device.Print("screen", "first frame drawn");
            }
        }
        else if (_activity.State == ActivityState.Resumed)
        {
            _redraw?.Dispose();
            _redraw = new Timer(_ => ScheduleTraversal(), null, 100, Timeout.Infinite);
        }
    }

    private static void Layout(View view, int parentWidth, int parentHeight)
    {
        var parameters = view.LayoutParameters;
        view.Width = parameters is { Width: >= 0 } ? parameters.Width : parentWidth;
        view.Height = parameters is { Height: >= 0 } ? parameters.Height : parentHeight;
        if (view is ViewGroup group)
        {
            foreach (var child in group.Children)
            {
                Layout(child, view.Width, view.Height);
            }
        }
    }
}

[Flags]
public enum WindowManagerFlags
{
    KeepScreenOn = 0x00000080,
}

public interface IWindowManager : Runtime.IJavaObject
{
    Display? DefaultDisplay { get; }

    WindowMetrics CurrentWindowMetrics { get; }
}

internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
{
    internal static readonly WindowManagerImpl Instance = new();

    public Display? DefaultDisplay { get; } = new();

    public WindowMetrics CurrentWindowMetrics
    {
        get
        {
            var screen = DisplayMetrics.Screen();
            return new WindowMetrics(new Rect(0, 0, screen.WidthPixels, screen.HeightPixels), new WindowInsets());
        }
    }
}

public sealed class Display : Java.Lang.Object
{
    /// <summary>Fills in the screen's size and density.</summary>
    public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(DisplayMetrics.Screen());
}

public sealed class WindowMetrics : Java.Lang.Object
{
    internal WindowMetrics(Rect bounds, WindowInsets windowInsets)
    {
        Bounds = bounds;
        WindowInsets = windowInsets;
    }

    public Rect Bounds { get; }

    public WindowInsets WindowInsets { get; }
}

/// <summary>The window's insets: the emulator's screen has no system bars drawn over the app here.</summary>
public sealed class WindowInsets : Java.Lang.Object
{
    public Insets GetInsetsIgnoringVisibility(int typeMask) => Insets.None;

    public static class Type
    {
        public static int SystemBars() => 0x1 | 0x2 | 0x4;
    }
}
