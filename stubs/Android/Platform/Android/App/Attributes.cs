// Stand-in: the Android.App attributes by which the device finds the app's components
// ([Activity] MainLauncher, [Service], [BroadcastReceiver] and their [IntentFilter]s).
using Android.Content.PM;

namespace Android.App;

/// <summary>
/// This stub holds only some of the properties of Xamarin.Android's ActivityAttribute; the real
/// attribute also has others, such as Icon and ConfigurationChanges.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class ActivityAttribute : Attribute
{
    public string? Label { get; set; }

    public bool MainLauncher { get; set; }

    public bool ResizeableActivity { get; set; }

    public LaunchMode LaunchMode { get; set; }

    public string? Theme { get; set; }

    public ScreenOrientation ScreenOrientation { get; set; }

    public bool Exported { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class ServiceAttribute : Attribute
{
    public bool Exported { get; set; }

    public ForegroundService ForegroundServiceType { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class BroadcastReceiverAttribute : Attribute
{
    public bool Exported { get; set; }

    public string? Permission { get; set; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class IntentFilterAttribute : Attribute
{
    public IntentFilterAttribute(string[] actions)
    {
        Actions = actions;
    }

    public string[] Actions { get; }

    public string[]? Categories { get; set; }

    public string? DataScheme { get; set; }

    public string? DataHost { get; set; }
}
