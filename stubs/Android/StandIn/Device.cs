// Stand-in: the emulated phone itself (not an Android API). It holds what a real device keeps outside
// the app: its storage folder, runtime-permission grants, switches, the current location fix, the open
// prompt, the UI thread and the lines the device shows. The platform stand-ins and stubs/Device use it.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml.Linq;

namespace StandIn;

public static class Device
{
    private static readonly object OutputLock = new();
    private static readonly HashSet<string> GrantSet = new(StringComparer.Ordinal);
    private static readonly HashSet<string> DeniedSet = new(StringComparer.Ordinal);
    private static readonly ConcurrentDictionary<string, bool> SwitchSet = new(StringComparer.OrdinalIgnoreCase)
    {
        ["network"] = true,
        ["location"] = true,
        ["notifications"] = true,
        ["datasaver"] = false,
        ["battery-exempt"] = false,
        ["biometrics"] = true,
        ["screenlock"] = true,
    };
    private static TaskCompletionSource<string>? _prompt;

    /// <summary>The device's storage folder (DEVICE_DATA, default ".device"), created on first use.</summary>
    public static string DataDir { get; } = Directory.CreateDirectory(
        Environment.GetEnvironmentVariable("DEVICE_DATA") is { Length: > 0 } dir ? dir : ".device").FullName;

    /// <summary>Where the lines the device shows go; stubs/Device and tests may replace it.</summary>
    public static Action<string> Output { get; set; } = Console.WriteLine;

    /// <summary>The one UI thread: lifecycle calls and all that is posted run on it.</summary>
    public static UiThread Ui { get; } = new();

    /// <summary>The installed app: its assembly, its folder and its manifest.</summary>
    public static InstalledApp? App { get; private set; }

    /// <summary>The current location fix, null until the first <c>location</c> command.</summary>
    public static LocationFix? Location { get; private set; }

    /// <summary>Raised on each new fix, after <see cref="Location"/> is set.</summary>
    public static event Action<LocationFix>? LocationChanged;

    /// <summary>Prints one line: the kind, a colon and the text.</summary>
    public static void Print(string kind, string text)
    {
        lock (OutputLock)
        {
            Output($"{kind}: {text}");
        }
    }

    public static InstalledApp Install(Assembly assembly)
    {
        App = new InstalledApp(assembly);
        lock (GrantSet)
        {
            GrantSet.UnionWith(ReadLines("grants"));
        }
        return App;
    }

    public static bool IsGranted(string permission)
    {
        lock (GrantSet)
        {
            return GrantSet.Contains(permission);
        }
    }

    public static void SetGrant(string permission, bool granted)
    {
        lock (GrantSet)
        {
            if (granted) GrantSet.Add(permission); else GrantSet.Remove(permission);
            WriteLines("grants", GrantSet);
        }
    }

    /// <summary>A runtime permission request: shown, then answered from the grant state.</summary>
    public static bool RequestPermission(string permission)
    {
        Print("permission", $"{permission} requested");
        var granted = IsGranted(permission);
        lock (GrantSet)
        {
            if (granted) DeniedSet.Remove(permission); else DeniedSet.Add(permission);
        }
        return granted;
    }

    /// <summary>True when the last request of the permission was denied and it is not granted since.</summary>
    public static bool WasDenied(string permission)
    {
        lock (GrantSet)
        {
            return DeniedSet.Contains(permission) && !GrantSet.Contains(permission);
        }
    }

    /// <summary>Switches: network, location, notifications, datasaver, battery-exempt, biometrics, screenlock.</summary>
    public static bool Is(string name) => SwitchSet.TryGetValue(name, out var on) && on;

    /// <summary>Raised after a switch is set.</summary>
    public static event Action<string, bool>? SwitchChanged;

    public static void Set(string name, bool on)
    {
        SwitchSet[name] = on;
        SwitchChanged?.Invoke(name, on);
    }

    public static void SetLocation(double latitude, double longitude, float accuracy)
    {
        var fix = new LocationFix(latitude, longitude, accuracy);
        Location = fix;
        LocationChanged?.Invoke(fix);
    }

    /// <summary>Shows a prompt and waits for the user's answer (<c>auth pass|fail|cancel</c>).</summary>
    public static Task<string> PromptAsync(string title, string text)
    {
        var prompt = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        Interlocked.Exchange(ref _prompt, prompt)?.TrySetResult("cancel");
        Print("prompt", $"{title} - {text}");
        return prompt.Task;
    }

    /// <summary>Answers the open prompt; false when none is open.</summary>
    public static bool Answer(string answer) => Interlocked.Exchange(ref _prompt, null)?.TrySetResult(answer) ?? false;

    public static string[] ReadLines(string name)
    {
        var path = Path.Combine(DataDir, name);
        return File.Exists(path) ? File.ReadAllLines(path) : [];
    }

    public static void WriteLines(string name, IEnumerable<string> lines) => File.WriteAllLines(Path.Combine(DataDir, name), lines);
}

public sealed record LocationFix(double Latitude, double Longitude, float Accuracy);

/// <summary>The app as installed: assembly, folder (Assets/, Resources/ beside it) and manifest values.</summary>
public sealed class InstalledApp
{
    private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

    public InstalledApp(Assembly assembly)
    {
        Assembly = assembly;
        Folder = Path.GetDirectoryName(assembly.Location)!;
        var manifest = XDocument.Load(Path.Combine(Folder, "AndroidManifest.xml")).Root!;
        Package = (string?)manifest.Attribute("package") ?? string.Empty;
        VersionName = (string?)manifest.Attribute(AndroidNs + "versionName") ?? string.Empty;
        Permissions = manifest.Elements("uses-permission").Select(e => (string?)e.Attribute(AndroidNs + "name") ?? string.Empty).ToArray();
        Debuggable = (bool?)manifest.Element("application")?.Attribute(AndroidNs + "debuggable") ?? false;
    }

    public Assembly Assembly { get; }

    public string Folder { get; }

    public string Package { get; }

    public string VersionName { get; }

    public string[] Permissions { get; }

    /// <summary>android:debuggable of the manifest's application element.</summary>
    public bool Debuggable { get; }
}

/// <summary>A single thread that runs posted work in order.</summary>
public sealed class UiThread
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public UiThread()
    {
        _thread = new Thread(() =>
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Device.Print("error", exception.ToString());
                }
            }
        }) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    public void Post(Action action) => _queue.Add(action);

    /// <summary>Runs the action on the UI thread and waits for it (inline when already there).</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (IsCurrent) return func();
        var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try { result.SetResult(func()); } catch (Exception e) { result.SetException(e); }
        });
        return result.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return true; });

    /// <summary>Waits until everything posted so far has run.</summary>
    public void Drain() => Invoke(() => true);
}
