// Stand-in: Android.App.Activity. The device (StandIn.Os) creates it and calls its lifecycle on the UI
// thread; its window inflates the app's layout file and lays out the views (StandIn: screen 1080 x
// 2400 at density 2.75, less the soft keyboard).
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using StandIn;

namespace Android.App;

public class Activity : ContextThemeWrapper
{
    private readonly Window _window;

    public Activity()
    {
        _window = new Window(this);
    }

    internal ActivityState State { get; private set; }

    public Intent? Intent { get; set; }

    public virtual Window? Window => _window;

    public virtual IWindowManager? WindowManager => WindowManagerImpl.Instance;

    protected virtual void OnCreate(Bundle? savedInstanceState)
    {
    }

    protected virtual void OnResume()
    {
    }

    protected virtual void OnPause()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void OnNewIntent(Intent? intent)
    {
    }

    protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data)
    {
    }

    /// <summary>Keys the activity does not take: not handled.</summary>
    public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent? e) => false;

    /// <summary>Inflates Resources/layout/NAME.xml of the app, NAME being the layout id's name in its Resource class.</summary>
    public virtual void SetContentView(int layoutResID) => _window.SetContentView(LayoutInflater.Inflate(layoutResID));

    public virtual View? FindViewById(int id) => _window.FindViewById(id);

    public T? FindViewById<T>(int id) where T : View => FindViewById(id) as T;

    /// <summary>Runs the action now when on the UI thread, else posts it there.</summary>
    public void RunOnUiThread(Action action)
    {
        if (Device.Ui.IsCurrent) action(); else Device.Ui.Post(action);
    }

    /// <summary>Sends the task to the background: the activity is paused.</summary>
    public bool MoveTaskToBack(bool nonRoot)
    {
        Device.Ui.Post(PerformPause);
        return true;
    }

    /// <summary>True after the user denied the permission once and has not granted it since.</summary>
    public bool ShouldShowRequestPermissionRationale(string permission) => Device.WasDenied(permission);

    public virtual void StartActivityForResult(Intent? intent, int requestCode) => StartActivity(intent);

    internal void PerformCreate(Bundle? savedInstanceState)
    {
        State = ActivityState.Created;
        OnCreate(savedInstanceState);
    }

    internal void PerformResume()
    {
        if (State is ActivityState.Resumed or ActivityState.Destroyed)
        {
            return;
        }
        State = ActivityState.Resumed;
        OnResume();
        _window.ScheduleTraversal();
    }

    internal void PerformPause()
    {
        if (State is not ActivityState.Resumed)
        {
            return;
        }
        State = ActivityState.Paused;
        OnPause();
    }

    /// <summary>A new intent for the running activity: paused first when in front, then resumed, as Android does.</summary>
    internal void PerformNewIntent(Intent intent)
    {
        var wasResumed = State == ActivityState.Resumed;
        PerformPause();
        OnNewIntent(intent);
        if (wasResumed || State == ActivityState.Paused)
        {
            PerformResume();
        }
    }

    internal bool PerformKeyDown(Keycode keyCode) => OnKeyDown(keyCode, new KeyEvent(KeyEventActions.Down, keyCode));
}

internal enum ActivityState
{
    Initialized,
    Created,
    Resumed,
    Paused,
    Destroyed,
}

public enum Result
{
    Canceled = 0,
    FirstUser = 1,
    Ok = -1,
}

public class Application : ContextWrapper
{
    public virtual void OnCreate()
    {
    }

    public override Context? ApplicationContext => this;
}
