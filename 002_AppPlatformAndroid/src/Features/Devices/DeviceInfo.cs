/*
 * Works out device facts once, when the class is first used, from Android build properties. It
 * reports whether the device looks like an emulator and whether its manufacturer matches a name
 * marked unsupported.
 */
using System.Text.RegularExpressions;

namespace App.Platform.Android.Features.Devices;

public static class DeviceInfo
{
    /// <summary>
    /// True if any one build field contains an emulator marker. A null field counts as no match,
    /// because the null-conditional result is compared to true.
    /// </summary>
    public static readonly bool IsEmulator = global::Android.OS.Build.Model?.Contains("sdk_gphone64_") == true
                                          || global::Android.OS.Build.Product?.Contains("sdk") == true
                                          || global::Android.OS.Build.Hardware?.Contains("goldfish") == true
                                          || global::Android.OS.Build.Hardware?.Contains("ranchu") == true
                                          || global::Android.OS.Build.VERSION.Release?.Contains("sdk_phone_") == true;

    public static readonly bool IsUnsupported = Regex.IsMatch(global::Android.OS.Build.Manufacturer ?? string.Empty, "OnePlus", RegexOptions.IgnoreCase);

    public static bool IsDebug => false;
}
