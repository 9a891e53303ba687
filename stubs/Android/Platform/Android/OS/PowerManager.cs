// Stand-in: Android.OS.PowerManager: battery optimisation exemption is the device's `battery-exempt` switch.
using Android.Content;
using StandIn;

namespace Android.OS;

public sealed class PowerManager : Java.Lang.Object
{
    internal static readonly PowerManager Instance = new();

    private PowerManager()
    {
    }

    public static PowerManager? FromContext(Context context) =>
        context.GetSystemService(Context.PowerService) as PowerManager;

    /// <summary>
    /// Other packages always get false here, whatever their exemption.
    /// </summary>
    public bool IsIgnoringBatteryOptimizations(string packageName) =>
        Device.Is("battery-exempt") && packageName == Os.InstalledApp.Package;
}
