// Stand-in: the device's system side (not an Android API): it starts the app's activities and
// services by their types, delivers broadcasts to receivers found by their [IntentFilter], and
// answers intents for other apps (browser, mail, phone, messages, settings) by printing them.
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace StandIn;

internal static class Os
{
    private static readonly object Lock = new();
    private static readonly Dictionary<Type, ServiceRecord> Services = new();
    private static readonly string[] ViewSchemes = ["http", "https", "mailto", "tel", "sms", "smsto"];
    private static Application? _application;
    private static int _startId;

    public static InstalledApp InstalledApp => Device.App ?? throw new InvalidOperationException("No app is installed on the device");

    /// <summary>The app's process-wide application context.</summary>
    public static Application Application
    {
        get
        {
            lock (Lock)
            {
                if (_application is null)
                {
                    _application = new Application();
                    Device.Ui.Post(_application.OnCreate);
                }
                return _application;
            }
        }
    }

    /// <summary>The app's activity that is running (created and not destroyed), if any.</summary>
    public static Activity? Activity { get; private set; }

    /// <summary>App component types of a kind with an [IntentFilter] that takes the action.</summary>
    public static IEnumerable<Type> FindComponents<TComponent>(string action) =>
        InstalledApp.Assembly.GetTypes().Where(t => typeof(TComponent).IsAssignableFrom(t) && !t.IsAbstract
            && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

    /// <summary>An app activity whose filter takes the implicit intent (action, default category, data scheme and host).</summary>
    private static Type? ResolveActivity(Intent intent) =>
        InstalledApp.Assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
            && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent)));

    private static bool Matches(IntentFilterAttribute filter, Intent intent)
    {
        var categories = filter.Categories ?? [];
        return filter.Actions.Contains(intent.Action)
               && categories.Contains(Intent.CategoryDefault)
               && (intent.Categories ?? []).All(categories.Contains)
               && (filter.DataScheme is null
                   ? intent.Data is null
                   : string.Equals(filter.DataScheme, intent.Data?.Scheme, StringComparison.OrdinalIgnoreCase)
                     && (filter.DataHost is null || string.Equals(filter.DataHost, intent.Data?.Host, StringComparison.OrdinalIgnoreCase)));
    }

    public static void StartActivity(Intent intent)
    {
        var type = intent.ComponentType ?? ResolveActivity(intent);
        if (type is not null)
        {
            if (!typeof(Activity).IsAssignableFrom(type))
            {
                throw new ActivityNotFoundException($"Unable to find explicit activity class {type.FullName}");
            }
            Device.Ui.Post(() => BringToFront(type, intent));
            return;
        }
        if (!IsHandledElsewhere(intent))
        {
            throw new ActivityNotFoundException($"No Activity found to handle {intent}");
        }
        Device.Print("activity", intent.Data is null ? intent.Action ?? string.Empty : $"{intent.Action} {intent.Data}");
    }

    /// <summary>Whether an activity (the app's or another app's) takes the intent.</summary>
    public static bool CanStartActivity(Intent intent) =>
        intent.ComponentType is { } type ? typeof(Activity).IsAssignableFrom(type) : ResolveActivity(intent) is not null || IsHandledElsewhere(intent);

    /// <summary>The device's other apps: a browser, mail, phone and messages for VIEW (maps for geo: after `set maps on`); the settings and Play services screens.</summary>
    private static bool IsHandledElsewhere(Intent intent)
    {
        var action = intent.Action ?? string.Empty;
        return action == Intent.ActionView
            ? ViewSchemes.Contains(intent.Data?.Scheme?.ToLowerInvariant()) || (Device.Is("maps") && string.Equals(intent.Data?.Scheme, "geo", StringComparison.OrdinalIgnoreCase))
            : action.StartsWith("android.settings.", StringComparison.Ordinal) || action.StartsWith("com.google.android.gms.", StringComparison.Ordinal);
    }

    /// <summary>The running activity gets the intent (it is single-task); else the activity is created and resumed.</summary>
    private static void BringToFront(Type type, Intent intent)
    {
        if (Activity is { } running && running.GetType() == type && running.State != ActivityState.Destroyed)
        {
            running.PerformNewIntent(intent);
            return;
        }
        var activity = (Activity)Activator.CreateInstance(type, nonPublic: true)!;
        activity.Intent = intent;
        Activity = activity;
        activity.PerformCreate(null);
        activity.PerformResume();
    }

    public static ComponentName StartService(Intent intent)
    {
        var type = intent.ComponentType;
        if (type is null || !typeof(Service).IsAssignableFrom(type))
        {
            throw new Java.Lang.IllegalArgumentException($"Service Intent must be explicit: {intent}");
        }
        ServiceRecord record;
        bool create;
        lock (Lock)
        {
            create = !Services.TryGetValue(type, out record!);
            if (create)
            {
                Services[type] = record = new ServiceRecord();
            }
        }
        var startId = Interlocked.Increment(ref _startId);
        Device.Ui.Post(() =>
        {
            if (create)
            {
                Device.Print("service", $"{type.Name} started");
                record.Instance = (Service)Activator.CreateInstance(type, nonPublic: true)!;
                record.Instance.OnCreate();
            }
            if (record.Instance is not null && !record.Stopped)
            {
                record.Instance.OnStartCommand(intent, 0, startId);
            }
        });
        return intent.Component!;
    }

    public static bool StopService(Intent intent) =>
        intent.ComponentType is { } type ? StopService(type, null) : throw new Java.Lang.IllegalArgumentException($"Service Intent must be explicit: {intent}");

    /// <summary>Stops a running service (only that instance when given): printed, then OnDestroy on the UI thread.</summary>
    public static bool StopService(Type type, Service? instance)
    {
        ServiceRecord? record;
        lock (Lock)
        {
            if (!Services.TryGetValue(type, out record) || (instance is not null && record.Instance != instance))
            {
                return false;
            }
            Services.Remove(type);
            record.Stopped = true;
        }
        Device.Ui.Post(() =>
        {
            Device.Print("service", $"{type.Name} stopped");
            record.Instance?.OnDestroy();
        });
        return true;
    }

    public static bool IsRunning(Type serviceType)
    {
        lock (Lock)
        {
            return Services.ContainsKey(serviceType);
        }
    }

    /// <summary>Delivers a broadcast to the receivers of the app that take it, each a new instance, on the UI thread.</summary>
    public static void SendBroadcast(Intent intent)
    {
        var receivers = intent.ComponentType is { } type
            ? [type]
            : FindComponents<BroadcastReceiver>(intent.Action ?? string.Empty).ToList();
        foreach (var receiver in receivers)
        {
            Device.Ui.Post(() => ((BroadcastReceiver)Activator.CreateInstance(receiver, nonPublic: true)!).OnReceive(Application, new Intent(intent)));
        }
    }

    private sealed class ServiceRecord
    {
        public Service? Instance { get; set; }

        public bool Stopped { get; set; }
    }
}
