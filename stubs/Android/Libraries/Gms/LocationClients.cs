// Stand-in: Play services' location clients (Android.Gms.Location) as the app calls them: the fused
// location client, the geofencing client and the settings client. Fixes and the location switch come
// from the stand-in device. Registrations are kept here, as Play services keeps them: on each new fix
// (StandIn.Device.LocationChanged) every location-update registration gets a LocationResult, and every
// geofence whose inside/outside state changed gets an enter or exit transition, both sent to their
// pending intents. Geofences added while the fix lies inside them get an enter at once. Turning the
// location switch off removes every geofence and sends each registration an error event.
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using StandIn;
using AndroidLocation = Android.Locations.Location;

namespace Android.Gms.Location;

public static class LocationServices
{
    public static IFusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient(context);

    public static IGeofencingClient GetGeofencingClient(Context context) => new GeofencingClient(context);

    public static SettingsClient GetSettingsClient(Context context) => new();
}

public interface IFusedLocationProviderClient : Runtime.IJavaObject
{
    /// <summary>The device's current fix; null with no fix or with the location switch off.</summary>
    Task<AndroidLocation?> GetCurrentLocationAsync(int priority, Tasks.CancellationToken? cancellationToken);

    Task RequestLocationUpdatesAsync(LocationRequest request, PendingIntent callbackIntent);

    Task RemoveLocationUpdatesAsync(PendingIntent callbackIntent);
}

public interface IGeofencingClient : Runtime.IJavaObject
{
    Task AddGeofencesAsync(GeofencingRequest geofencingRequest, PendingIntent pendingIntent);

    Task RemoveGeofencesAsync(PendingIntent pendingIntent);
}

public sealed class SettingsClient : GoogleApi
{
    internal SettingsClient()
    {
    }

    /// <summary>Satisfied while the location switch is on; otherwise the user can be asked to turn it on.</summary>
    public Task<LocationSettingsResponse> CheckLocationSettingsAsync(LocationSettingsRequest locationSettingsRequest) =>
        Device.Is("location")
            ? Task.FromResult(new LocationSettingsResponse())
            : Task.FromException<LocationSettingsResponse>(new ResolvableApiException(new Statuses(CommonStatusCodes.ResolutionRequired, "RESOLUTION_REQUIRED")));
}

public sealed class LocationSettingsResponse : Java.Lang.Object
{
    internal LocationSettingsResponse()
    {
    }
}

internal sealed class FusedLocationProviderClient(Context context) : Java.Lang.Object, IFusedLocationProviderClient
{
    public Task<AndroidLocation?> GetCurrentLocationAsync(int priority, Tasks.CancellationToken? cancellationToken) =>
        LocationRegistry.Run(() =>
        {
            LocationRegistry.CheckPermission(fineOnly: false);
            return Device.Is("location") && Device.Location is { } fix ? LocationRegistry.ToLocation(fix) : null;
        });

    public Task RequestLocationUpdatesAsync(LocationRequest request, PendingIntent callbackIntent) =>
        LocationRegistry.Run(() =>
        {
            LocationRegistry.CheckPermission(fineOnly: false);
            return LocationRegistry.AddUpdates(callbackIntent, context);
        });

    public Task RemoveLocationUpdatesAsync(PendingIntent callbackIntent) =>
        LocationRegistry.Run(() => LocationRegistry.RemoveUpdates(callbackIntent));
}

internal sealed class GeofencingClient(Context context) : Java.Lang.Object, IGeofencingClient
{
    public Task AddGeofencesAsync(GeofencingRequest geofencingRequest, PendingIntent pendingIntent) =>
        LocationRegistry.Run(() =>
        {
            LocationRegistry.CheckPermission(fineOnly: true);
            if (!Device.Is("location"))
            {
                throw new ApiException(new Statuses(GeofenceStatusCodes.GeofenceNotAvailable, "GEOFENCE_NOT_AVAILABLE"));
            }
            return LocationRegistry.AddGeofences(geofencingRequest.Geofences, pendingIntent, context);
        });

    public Task RemoveGeofencesAsync(PendingIntent pendingIntent) =>
        LocationRegistry.Run(() => LocationRegistry.RemoveGeofences(pendingIntent));
}

/// <summary>Play services' side: the kept registrations and their delivery on each new fix.</summary>
internal static class LocationRegistry
{
    internal const string ResultExtra = "com.google.android.gms.location.EXTRA_LOCATION_RESULT";
    internal const string GeofencingExtra = "com.google.android.location.intent.extra.GEOFENCING_EVENT";
    private const string CoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
    private const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";

    private static readonly object Lock = new();
    private static readonly Dictionary<PendingIntent, Context> Updates = new();
    private static readonly List<Fence> Fences = [];

    static LocationRegistry()
    {
        Device.LocationChanged += OnLocationChanged;
        Device.SwitchChanged += OnSwitchChanged;
    }

    public static Task<T> Run<T>(Func<T> func)
    {
        try
        {
            return Task.FromResult(func());
        }
        catch (Exception exception)
        {
            return Task.FromException<T>(exception);
        }
    }

    public static void CheckPermission(bool fineOnly)
    {
        if (!Device.IsGranted(FineLocation) && (fineOnly || !Device.IsGranted(CoarseLocation)))
        {
            throw new Java.Lang.SecurityException(fineOnly
                ? "Client must have ACCESS_FINE_LOCATION permission to perform geofencing."
                : "Client must have ACCESS_COARSE_LOCATION or ACCESS_FINE_LOCATION permission.");
        }
    }

    public static AndroidLocation ToLocation(LocationFix fix) =>
        new("fused") { Latitude = fix.Latitude, Longitude = fix.Longitude, Accuracy = fix.Accuracy, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };

    public static bool AddUpdates(PendingIntent intent, Context context)
    {
        lock (Lock)
        {
            Updates[intent] = context;
        }
        return true;
    }

    public static bool RemoveUpdates(PendingIntent intent)
    {
        lock (Lock)
        {
            return Updates.Remove(intent);
        }
    }

    /// <summary>
    /// Adds the geofences; one with a request id already added replaces it. As the request's default
    /// initial trigger, the fences that the current fix lies inside start inside and get an enter at once.
    /// </summary>
    public static bool AddGeofences(IEnumerable<IGeofence> geofences, PendingIntent intent, Context context)
    {
        var fix = Device.Location is { } current ? ToLocation(current) : null;
        var entered = new List<IGeofence>();
        lock (Lock)
        {
            foreach (var geofence in geofences.Cast<CircularGeofence>())
            {
                Fences.RemoveAll(fence => fence.Geofence.RequestId == geofence.RequestId);
                var expiresAt = geofence.ExpirationDuration < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(geofence.ExpirationDuration);
                var fence = new Fence(geofence, intent, context, expiresAt) { Inside = fix is not null && IsInside(fix, geofence) };
                Fences.Add(fence);
                if (fence.Inside && (geofence.TransitionTypes & Geofence.GeofenceTransitionEnter) != 0)
                {
                    entered.Add(geofence);
                }
            }
        }
        if (entered.Count > 0)
        {
            intent.Send(context, 0, new Intent().PutExtra(GeofencingExtra, new GeofencingEvent(Geofence.GeofenceTransitionEnter, entered)));
        }
        return true;
    }

    private static bool IsInside(AndroidLocation location, CircularGeofence geofence) =>
        location.DistanceTo(new AndroidLocation("geofence") { Latitude = geofence.Latitude, Longitude = geofence.Longitude }) <= geofence.Radius;

    public static bool RemoveGeofences(PendingIntent intent)
    {
        lock (Lock)
        {
            return Fences.RemoveAll(fence => fence.Intent == intent) > 0;
        }
    }

    /// <summary>With location turned off, the geofences are removed and each registration gets an error event.</summary>
    private static void OnSwitchChanged(string name, bool on)
    {
        if (on || !name.Equals("location", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        List<Fence> removed;
        lock (Lock)
        {
            removed = [.. Fences];
            Fences.Clear();
        }
        foreach (var fence in removed.DistinctBy(fence => fence.Intent))
        {
            fence.Intent.Send(fence.Context, 0, new Intent().PutExtra(GeofencingExtra, new GeofencingEvent(-1, null)));
        }
    }

    /// <summary>Geofence transitions first (enter and exit, each with its geofences), then the location updates.</summary>
    private static void OnLocationChanged(LocationFix fix)
    {
        if (!Device.Is("location"))
        {
            return;
        }
        var location = ToLocation(fix);
        var deliveries = new List<(PendingIntent Intent, Context Context, Extra Extra)>();
        lock (Lock)
        {
            Fences.RemoveAll(fence => fence.ExpiresAt < DateTime.UtcNow);
            foreach (var group in Fences.GroupBy(fence => fence.Intent))
            {
                var entered = new List<IGeofence>();
                var exited = new List<IGeofence>();
                foreach (var fence in group)
                {
                    var inside = IsInside(location, fence.Geofence);
                    if (inside == fence.Inside)
                    {
                        continue;
                    }
                    fence.Inside = inside;
                    var transition = inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit;
                    if ((fence.Geofence.TransitionTypes & transition) != 0)
                    {
                        (inside ? entered : exited).Add(fence.Geofence);
                    }
                }
                var context = group.First().Context;
                if (entered.Count > 0)
                {
                    deliveries.Add((group.Key, context, new Extra(GeofencingExtra, new GeofencingEvent(Geofence.GeofenceTransitionEnter, entered))));
                }
                if (exited.Count > 0)
                {
                    deliveries.Add((group.Key, context, new Extra(GeofencingExtra, new GeofencingEvent(Geofence.GeofenceTransitionExit, exited))));
                }
            }
            deliveries.AddRange(Updates.Select(update => (update.Key, update.Value, new Extra(ResultExtra, new LocationResult(location)))));
        }
        foreach (var (intent, context, extra) in deliveries)
        {
            intent.Send(context, 0, new Intent().PutExtra(extra.Name, extra.Value));
        }
    }

    private sealed record Extra(string Name, OS.IParcelable Value);

    private sealed class Fence(CircularGeofence geofence, PendingIntent intent, Context context, DateTime expiresAt)
    {
        public CircularGeofence Geofence { get; } = geofence;

        public PendingIntent Intent { get; } = intent;

        public Context Context { get; } = context;

        public DateTime ExpiresAt { get; } = expiresAt;

        public bool Inside { get; set; }
    }
}
