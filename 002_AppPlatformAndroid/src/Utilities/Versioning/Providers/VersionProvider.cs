/*
 * Reports version facts for the device and app: the OS release as "Android <release>", the app
 * package's version name, and the device model.
 */
using Android.Content;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Versioning.Interfaces;

namespace App.Platform.Android.Utilities.Versioning.Providers;

internal sealed class VersionProvider : IVersionProvider
{
    private readonly InstanceProvider _instanceProvider;
    
    public VersionProvider(InstanceProvider instanceProvider)
    {
        _instanceProvider = instanceProvider;
    }
    
    public string GetOsVersion()
    {
        // For example, release "14" gives "Android 14"; a null release throws to the caller.
        string release = global::Android.OS.Build.VERSION.Release ?? throw new Exception("Android OS version is null");
        return $"Android {release}";
    }
    
    public string GetPackageVersion()
    {
        try
        {
            // Get the current context
            Context context = _instanceProvider.Get<Context>() ?? throw new Exception("Context is null");
            global::Android.Content.PM.PackageManager packageManager = context.PackageManager ?? throw new Exception("Context.PackageManager is null");
            // API 33 and later use the PackageInfoFlags overload, older versions the int-flag
            // overload; 0 asks for no extra package data.
            string packageName = context.PackageName ?? throw new Exception("Context.PackageName is null");

            // Get PackageInfo
            global::Android.Content.PM.PackageInfo? packageInfo = OperatingSystem.IsAndroidVersionAtLeast(33) 
                ? packageManager.GetPackageInfo(packageName, global::Android.Content.PM.PackageManager.PackageInfoFlags.Of(0))
                : packageManager.GetPackageInfo(packageName, 0);

            // Extract version information
            return packageInfo?.VersionName ?? throw new Exception("PackageInfo.VersionName is null");
        }
        catch
        {
            // Any failure, including the null checks above, falls back to "0.0.0" instead of
            // throwing.
            return "0.0.0";
        }
    }
    
    public string GetProductName()
    {
        // Unlike GetPackageVersion, a null model throws to the caller.
        return global::Android.OS.Build.Model ?? throw new Exception("Product name is null");
    }
}
