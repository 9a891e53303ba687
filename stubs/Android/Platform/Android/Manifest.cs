// Stand-in: Android.Manifest.Permission, the permission names that the app asks for.
namespace Android;

public static class Manifest
{
    public static class Permission
    {
        public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        public const string RecordAudio = "android.permission.RECORD_AUDIO";
    }
}
