/*
 * Treats two geofence items as the same when their Ids match and their latitude, longitude and
 * radius each differ by less than 0.00005.
 */
using App.Core.Features.Geofences.Apis.Models;

namespace App.Platform.Android.Features.Geofences.Extensions;

internal static class GeofenceExtensions
{
    private const double Epsilon = 0.00005;

    public static bool IsSame(this GeofenceItemViewModel a, GeofenceItemViewModel b)
    {
        return a.Id == b.Id
            && Math.Abs(a.Latitude - b.Latitude) < Epsilon
            && Math.Abs(a.Longitude - b.Longitude) < Epsilon
            && Math.Abs(a.Radius - b.Radius) < Epsilon;
    }
}
