// Stand-in: Android.Content.Context and ContextWrapper. Every context of the app (application,
// activity, service) reaches the one installed app on the device: its storage under DEVICE_DATA,
// its preferences file, its package, its assets, the system services and the system that starts
// activities and services (StandIn.Os).
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using StandIn;

namespace Android.Content;

public abstract class Context : Java.Lang.Object
{
    public const string AudioService = "audio";
    public const string ConnectivityService = "connectivity";
    public const string LocationService = "location";
    public const string NotificationService = "notification";
    public const string PowerService = "power";
    public const string WindowService = "window";

    public virtual Context? ApplicationContext => Os.Application;

    public virtual string? PackageName => Os.InstalledApp.Package;

    public virtual PackageManager? PackageManager => PackageManager.Instance;

    public virtual ApplicationInfo? ApplicationInfo => new(Os.InstalledApp);

    public virtual Java.IO.File? FilesDir => new(Directory.CreateDirectory(Path.Combine(Device.DataDir, "files")).FullName);

    public virtual AssetManager? Assets => new(Path.Combine(Os.InstalledApp.Folder, "Assets"));

    public virtual Resources? Resources => Resources.System;

    public virtual ISharedPreferences? GetSharedPreferences(string? name, FileCreationMode mode) =>
        SharedPreferences.Open(name ?? "null");

    public virtual Java.Lang.Object? GetSystemService(string name) => name switch
    {
        AudioService => Media.AudioManager.Instance,
        ConnectivityService => Net.ConnectivityManager.Instance,
        LocationService => Locations.LocationManager.Instance,
        NotificationService => NotificationManager.Instance,
        PowerService => OS.PowerManager.Instance,
        WindowService => Views.WindowManagerImpl.Instance,
        _ => null,
    };

    public virtual void StartActivity(Intent? intent) => Os.StartActivity(intent ?? throw new Java.Lang.NullPointerException("intent"));

    public virtual ComponentName? StartService(Intent? service) => Os.StartService(service ?? throw new Java.Lang.NullPointerException("service"));

    /// <summary>
    /// This only starts the service; Android also requires the service to call StartForeground
    /// within a few seconds or raises an error, which this stub does not check.
    /// </summary>
    public virtual ComponentName? StartForegroundService(Intent? service) => StartService(service);

    public virtual bool StopService(Intent? name) => Os.StopService(name ?? throw new Java.Lang.NullPointerException("name"));
}

public class ContextWrapper : Context
{
}

public enum FileCreationMode
{
    Private = 0,
}

public interface ISharedPreferences : Runtime.IJavaObject
{
    string? GetString(string? key, string? defValue);

    ISharedPreferencesEditor? Edit();
}

public interface ISharedPreferencesEditor : Runtime.IJavaObject
{
    ISharedPreferencesEditor? PutString(string? key, string? value);

    ISharedPreferencesEditor? Remove(string? key);

    bool Commit();

    void Apply();
}

/// <summary>A preferences file under DEVICE_DATA/shared_prefs, one instance per name, written on commit.</summary>
internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
{
    private static readonly Dictionary<string, SharedPreferences> Files = new(StringComparer.Ordinal);
    private readonly string _path;
    private readonly Dictionary<string, string> _values;

    private SharedPreferences(string path)
    {
        _path = path;
        _values = File.Exists(path)
            ? System.Xml.Linq.XDocument.Load(path).Root!.Elements("string")
                .ToDictionary(e => (string)e.Attribute("name")!, e => e.Value, StringComparer.Ordinal)
            : new Dictionary<string, string>(StringComparer.Ordinal);
    }

    public static SharedPreferences Open(string name)
    {
        lock (Files)
        {
            if (!Files.TryGetValue(name, out var preferences))
            {
                var folder = Directory.CreateDirectory(Path.Combine(Device.DataDir, "shared_prefs")).FullName;
                Files[name] = preferences = new SharedPreferences(Path.Combine(folder, name + ".xml"));
            }
            return preferences;
        }
    }

    public string? GetString(string? key, string? defValue)
    {
        lock (_values)
        {
            return key is not null && _values.TryGetValue(key, out var value) ? value : defValue;
        }
    }

    public ISharedPreferencesEditor? Edit() => new Editor(this);

    private bool Write(Dictionary<string, string?> changes)
    {
        lock (_values)
        {
            foreach (var (key, value) in changes)
            {
                if (value is null) _values.Remove(key); else _values[key] = value;
            }
            var document = new System.Xml.Linq.XElement("map",
                _values.Select(pair => new System.Xml.Linq.XElement("string", new System.Xml.Linq.XAttribute("name", pair.Key), pair.Value)));
            var temporary = _path + ".tmp";
            document.Save(temporary);
            File.Move(temporary, _path, true);
            // This always gives true, and a failed write throws instead; Android's commit returns
            // false when the write to disk fails.
            return true;
        }
    }

    private sealed class Editor(SharedPreferences preferences) : Java.Lang.Object, ISharedPreferencesEditor
    {
        private readonly Dictionary<string, string?> _changes = new(StringComparer.Ordinal);

        public ISharedPreferencesEditor? PutString(string? key, string? value)
        {
            _changes[key ?? "null"] = value;
            return this;
        }

        public ISharedPreferencesEditor? Remove(string? key)
        {
            _changes[key ?? "null"] = null;
            return this;
        }

        /// <summary>
        /// The editor keeps its changes after a commit, so a later commit or apply writes them
        /// again; Android clears an editor's pending changes once they are committed.
        /// </summary>
        public bool Commit() => preferences.Write(_changes);

        /// <summary>
        /// This writes the file before returning, whereas Android's apply updates memory at once
        /// and writes to disk in the background.
        /// </summary>
        public void Apply() => preferences.Write(_changes);
    }
}

public abstract class BroadcastReceiver : Java.Lang.Object
{
    public abstract void OnReceive(Context? context, Intent? intent);
}
