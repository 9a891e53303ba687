// Stand-in: Play services' location requests and results (Android.Gms.Location) as the app builds and
// reads them: location and geofencing requests, geofences, the geofencing event and the location result
// that LocationClients.cs sends to pending intents, and the status codes the app compares.
using Android.Content;
using Android.OS;
using AndroidLocation = Android.Locations.Location;

namespace Android.Gms.Location;

/// <summary>
/// Builders and value types for location and geofencing requests and their results: each builder
/// gathers settings through chained setters and Build copies them into an immutable object, and the
/// geofencing event and location result are read back from a pending intent's extras by their
/// static lookups.
/// </summary>
public static class Priority
{
    public const int PriorityHighAccuracy = 100;
    public const int PriorityBalancedPowerAccuracy = 102;
}

public static class Geofence
{
    public const int GeofenceTransitionEnter = 1;
    public const int GeofenceTransitionExit = 2;
    public const long NeverExpire = -1;
}

public static class GeofenceStatusCodes
{
    public const int GeofenceNotAvailable = 1000;
}

public sealed class LocationSettingsStatusCodes : Android.Gms.Common.Apis.CommonStatusCodes
{
    public const int SettingsChangeUnavailable = 8502;
}

public sealed class LocationRequest : Java.Lang.Object
{
    private LocationRequest(int priority, long intervalMillis, long minUpdateIntervalMillis, long maxUpdateDelayMillis)
    {
        Priority = priority;
        IntervalMillis = intervalMillis;
        MinUpdateIntervalMillis = minUpdateIntervalMillis;
        MaxUpdateDelayMillis = maxUpdateDelayMillis;
    }

    internal int Priority { get; }

    internal long IntervalMillis { get; }

    internal long MinUpdateIntervalMillis { get; }

    internal long MaxUpdateDelayMillis { get; }

    public sealed class Builder : Java.Lang.Object
    {
        private readonly long _intervalMillis;
        private int _priority = Location.Priority.PriorityBalancedPowerAccuracy;
        private long _minUpdateIntervalMillis = -1;
        private long _maxUpdateDelayMillis;

        public Builder(int priority, long intervalMillis)
            : this(intervalMillis)
        {
            _priority = priority;
        }

        public Builder(long intervalMillis)
        {
            _intervalMillis = intervalMillis;
        }

        public Builder SetPriority(int priority)
        {
            _priority = priority;
            return this;
        }

        public Builder SetMinUpdateIntervalMillis(long minUpdateIntervalMillis)
        {
            _minUpdateIntervalMillis = minUpdateIntervalMillis;
            return this;
        }

        public Builder SetMaxUpdateDelayMillis(long maxUpdateDelayMillis)
        {
            _maxUpdateDelayMillis = maxUpdateDelayMillis;
            return this;
        }

        /// <summary>The minimum interval defaults to the interval.</summary>
        public LocationRequest Build() =>
            new(_priority, _intervalMillis, _minUpdateIntervalMillis < 0 ? _intervalMillis : _minUpdateIntervalMillis, _maxUpdateDelayMillis);
    }
}

public sealed class LocationSettingsRequest : Java.Lang.Object
{
    private LocationSettingsRequest(IList<LocationRequest> locationRequests, bool alwaysShow)
    {
        LocationRequests = locationRequests;
        AlwaysShow = alwaysShow;
    }

    internal IList<LocationRequest> LocationRequests { get; }

    internal bool AlwaysShow { get; }

    public sealed class Builder : Java.Lang.Object
    {
        private readonly List<LocationRequest> _locationRequests = [];
        private bool _alwaysShow;

        public Builder AddLocationRequest(LocationRequest request)
        {
            _locationRequests.Add(request);
            return this;
        }

        public Builder SetAlwaysShow(bool show)
        {
            _alwaysShow = show;
            return this;
        }

        public LocationSettingsRequest Build() => new([.. _locationRequests], _alwaysShow);
    }
}

public interface IGeofence : Runtime.IJavaObject
{
    string RequestId { get; }
}

/// <summary>What GeofenceBuilder builds: a circle around a point, with the transitions it reports.</summary>
internal sealed class CircularGeofence(string requestId, double latitude, double longitude, float radius, int transitionTypes, long expirationDuration)
    : Java.Lang.Object, IGeofence
{
    public string RequestId { get; } = requestId;

    public double Latitude { get; } = latitude;

    public double Longitude { get; } = longitude;

    public float Radius { get; } = radius;

    public int TransitionTypes { get; } = transitionTypes;

    /// <summary>Milliseconds from registration; negative: never expires.</summary>
    public long ExpirationDuration { get; } = expirationDuration;
}

public sealed class GeofenceBuilder : Java.Lang.Object
{
    private string? _requestId;
    private double _latitude;
    private double _longitude;
    private float _radius;
    private int _transitionTypes;
    private long _expirationDuration;

    public GeofenceBuilder SetCircularRegion(double latitude, double longitude, float radius)
    {
        _latitude = latitude;
        _longitude = longitude;
        _radius = radius;
        return this;
    }

    public GeofenceBuilder SetExpirationDuration(long durationMillis)
    {
        _expirationDuration = durationMillis;
        return this;
    }

    public GeofenceBuilder SetRequestId(string requestId)
    {
        _requestId = requestId;
        return this;
    }

    public GeofenceBuilder SetTransitionTypes(int transitionTypes)
    {
        _transitionTypes = transitionTypes;
        return this;
    }

    /// <summary>
    /// Only a missing request id throws here; Play services' Geofence.Builder also throws
    /// IllegalArgumentException when the transition types, the circular region or the expiration
    /// were not set, whereas this stub builds them as zero (a zero-radius circle at 0,0 with an
    /// expiration of 0).
    /// </summary>
    public IGeofence Build() =>
        new CircularGeofence(_requestId ?? throw new Java.Lang.IllegalArgumentException("Request ID not set."),
            _latitude, _longitude, _radius, _transitionTypes, _expirationDuration);
}

public sealed class GeofencingRequest : Java.Lang.Object
{
    private GeofencingRequest(IList<IGeofence> geofences)
    {
        Geofences = geofences;
    }

    internal IList<IGeofence> Geofences { get; }

    public sealed class Builder : Java.Lang.Object
    {
        private readonly List<IGeofence> _geofences = [];

        public Builder AddGeofences(IList<IGeofence> geofences)
        {
            _geofences.AddRange(geofences);
            return this;
        }

        /// <summary>
        /// An empty list builds here; Play services' GeofencingRequest.Builder throws
        /// IllegalArgumentException when no geofence was added.
        /// </summary>
        public GeofencingRequest Build() => new([.. _geofences]);
    }
}

/// <summary>A geofence transition as delivered in a pending intent's extras (parcelable for that).</summary>
public sealed class GeofencingEvent : Java.Lang.Object, IParcelable
{
    internal GeofencingEvent(int geofenceTransition, IList<IGeofence>? triggeringGeofences)
    {
        GeofenceTransition = geofenceTransition;
        TriggeringGeofences = triggeringGeofences;
    }

    public int GeofenceTransition { get; }

    /// <summary>Null for an error event.</summary>
    public IList<IGeofence>? TriggeringGeofences { get; }

    /// <summary>True for an error event (geofencing not available), which names no geofences.</summary>
    public bool HasError => TriggeringGeofences is null;

    /// <summary>The event an intent carries; null for an intent that is not a geofence transition.</summary>
    public static GeofencingEvent? FromIntent(Intent? intent) =>
        intent?.GetParcelableExtra(LocationRegistry.GeofencingExtra) as GeofencingEvent;
}

public sealed class LocationResult : Java.Lang.Object, IParcelable
{
    internal LocationResult(AndroidLocation lastLocation)
    {
        LastLocation = lastLocation;
    }

    public AndroidLocation LastLocation { get; }

    /// <summary>The result an intent carries; null for an intent that is not a location update.</summary>
    public static LocationResult? ExtractResult(Intent? intent) =>
        intent?.GetParcelableExtra(LocationRegistry.ResultExtra) as LocationResult;
}
