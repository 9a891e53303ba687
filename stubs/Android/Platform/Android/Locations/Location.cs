// Stand-in: Android.Locations: a location fix (distance computed on the WGS84 mean sphere, haversine)
// and the location manager, whose switch is the device's `location` switch.
using Android.Content;
using StandIn;

namespace Android.Locations;

public class Location : Java.Lang.Object, OS.IParcelable
{
    private const double EarthRadius = 6371008.8;
    public Location(string? provider)
    {
    }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public long Time { get; set; }

    public float Accuracy { get; set; }

    /// <summary>The great-circle distance in metres.</summary>
    public float DistanceTo(Location dest)
    {
        static double Radians(double degrees) => degrees * Math.PI / 180;
        var dLat = Radians(dest.Latitude - Latitude);
        var dLng = Radians(dest.Longitude - Longitude);
        var a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(Radians(Latitude)) * Math.Cos(Radians(dest.Latitude)) * Math.Pow(Math.Sin(dLng / 2), 2);
        return (float)(2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a))));
    }
}

public sealed class LocationManager : Java.Lang.Object
{
    internal static readonly LocationManager Instance = new();

    private LocationManager()
    {
    }

    public static LocationManager? FromContext(Context context) =>
        context.GetSystemService(Context.LocationService) as LocationManager;

    public bool IsLocationEnabled => Device.Is("location");
}
