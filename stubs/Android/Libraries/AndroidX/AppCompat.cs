// Stand-in: AndroidX activity and compat helpers as the app calls them: AppCompatActivity (the app's
// activity base), the splash screen install, the main-thread executor (posts to the device's UI thread)
// and the permission-rationale question (answered from the device's past denials).
using Android.App;
using Android.Content;
using StandIn;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.Core.SplashScreen
{
    /// <summary>The splash screen of an activity; it stays until the activity draws its first frame.</summary>
    public sealed class SplashScreen : Java.Lang.Object
    {
        private SplashScreen(Activity activity)
        {
            Activity = activity;
        }

        internal Activity Activity { get; }

        public static SplashScreen InstallSplashScreen(Activity activity) => new(activity);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Java.Util.Concurrent.IExecutor GetMainExecutor(Context context) => new MainExecutor();

        private sealed class MainExecutor : Java.Lang.Object, Java.Util.Concurrent.IExecutor
        {
            public void Execute(Java.Lang.IRunnable? command) => Device.Ui.Post(() => command?.Run());
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>True after a denied request of the permission, until it is granted.</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            activity.ShouldShowRequestPermissionRationale(permission);
    }
}
