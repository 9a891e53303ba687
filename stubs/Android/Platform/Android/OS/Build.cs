// Stand-in: Android.OS.Build, the device's build values: the Android SDK emulator at API 28 / Android 9,
// agreeing with OperatingSystem.IsAndroidVersionAtLeast, which is false here.
namespace Android.OS;

public static class Build
{
    public static string? Manufacturer => "Google";

    public static string? Model => "sdk_gphone64_x86_64";

    public static string? Product => "sdk_gphone64_x86_64";

    public static string? Hardware => "ranchu";

    public static class VERSION
    {
        public static string? Release => "9";

        public static string? Incremental => "5124027";

        public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
    }
}

public enum BuildVersionCodes
{
    P = 28,
    Tiramisu = 33,
}
