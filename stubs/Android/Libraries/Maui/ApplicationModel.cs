// Stand-in: MAUI Essentials' Android application model (Microsoft.Maui.ApplicationModel) as the app calls
// it: permissions with their Android permission lists (the device's API 28 lists), whose status comes from
// the device's runtime grants and whose requests go to the device; the main thread (the device's UI
// thread); the launcher (opens a URI with a VIEW activity); and the platform's current activity.
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using StandIn;

namespace Microsoft.Maui.ApplicationModel;

public enum PermissionStatus
{
    Unknown,
    Denied,
    Granted,
}

public static class Permissions
{
    private const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
    private const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
    private const string RecordAudio = "android.permission.RECORD_AUDIO";

    public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
        where TPermission : BasePlatformPermission, new() => new TPermission().CheckStatusAsync();

    public static Task<PermissionStatus> RequestAsync<TPermission>()
        where TPermission : BasePlatformPermission, new() => new TPermission().RequestAsync();

    public static bool ShouldShowRationale<TPermission>()
        where TPermission : BasePlatformPermission, new() => new TPermission().ShouldShowRationale();

    public class BasePlatformPermission
    {
        public virtual (string AndroidPermission, bool IsRuntime)[] RequiredPermissions => [];

        private IEnumerable<string> RuntimePermissions =>
            RequiredPermissions.Where(permission => permission.IsRuntime).Select(permission => permission.AndroidPermission);

        /// <summary>Granted when the device grants every runtime permission of the list.</summary>
        public virtual Task<PermissionStatus> CheckStatusAsync() =>
            Task.FromResult(RuntimePermissions.All(Device.IsGranted) ? PermissionStatus.Granted : PermissionStatus.Denied);

        /// <summary>Asks the device for each runtime permission not granted yet.</summary>
        public virtual Task<PermissionStatus> RequestAsync()
        {
            var granted = true;
            foreach (var permission in RuntimePermissions.Where(permission => !Device.IsGranted(permission)).ToList())
            {
                granted = Device.RequestPermission(permission) && granted;
            }
            return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>True when a runtime permission of the list was denied before (false with no activity).</summary>
        public virtual bool ShouldShowRationale() =>
            Platform.CurrentActivity is { } activity
            && RuntimePermissions.Any(permission => ActivityCompat.ShouldShowRequestPermissionRationale(activity, permission));
    }

    public class LocationWhenInUse : BasePlatformPermission
    {
        public override (string AndroidPermission, bool IsRuntime)[] RequiredPermissions =>
            [(AccessCoarseLocation, true), (AccessFineLocation, true)];
    }

    public class LocationAlways : BasePlatformPermission
    {
        public override (string AndroidPermission, bool IsRuntime)[] RequiredPermissions =>
            [(AccessCoarseLocation, true), (AccessFineLocation, true)];
    }

    public class Microphone : BasePlatformPermission
    {
        public override (string AndroidPermission, bool IsRuntime)[] RequiredPermissions =>
            [(RecordAudio, true)];
    }
}

public static class MainThread
{
    /// <summary>Runs the function on the UI thread (at once when already there) and gives its result.</summary>
    public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
    {
        if (Device.Ui.IsCurrent)
        {
            return funcTask();
        }
        var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Device.Ui.Post(async () =>
        {
            try
            {
                result.SetResult(await funcTask().ConfigureAwait(false));
            }
            catch (Exception exception)
            {
                result.SetException(exception);
            }
        });
        return result.Task;
    }
}

public static class Launcher
{
    /// <summary>Whether an activity on the device takes a VIEW intent of the URI.</summary>
    public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Os.CanStartActivity(ViewIntent(uri)));

    /// <summary>Starts the VIEW activity of the URI (the device prints <c>activity: ...</c>).</summary>
    public static Task OpenAsync(string uri)
    {
        ((Context?)Platform.CurrentActivity ?? Os.Application).StartActivity(ViewIntent(uri));
        return Task.CompletedTask;
    }

    private static Intent ViewIntent(string uri) =>
        new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).SetFlags(ActivityFlags.NewTask);
}

public static class Platform
{
    private static Activity? _activity;

    /// <summary>The activity given to <see cref="Init"/>, while it is not destroyed.</summary>
    public static Activity? CurrentActivity => _activity is { State: not ActivityState.Destroyed } activity ? activity : null;

    public static void Init(Activity activity, Bundle? bundle) => _activity = activity;
}
