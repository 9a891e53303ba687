/*
 * Links the app's geofence list to fused location updates and turns each location fix into
 * membership patches. UpdateAsync registers or removes a balanced-power location request whose
 * results arrive as intents for GeofenceComponent, and it remembers the list it applied.
 * IntentAsync takes the fix from such an intent, checks it against that remembered list, and hands
 * any inside/outside changes to PatchService without awaiting them. _patchStates holds the last
 * inside flag reported for each geofence Id, so only changes are sent, and it is cleared whenever
 * a new list is applied.
 */
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;
using App.Core.Features.Geofences.Apis.Models;
using App.Core.Features.Logging;
using App.Core.Features.Logging.Providers;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Features.Geofences.Components;
using App.Platform.Android.Features.Geofences.Extensions;

namespace App.Platform.Android.Features.Geofences.Services;

internal sealed class GeolocationService
{
    private const int RequestCode = 1000;

    private readonly InstanceProvider _instanceProvider;
    private readonly Logger _logger;
    private readonly PatchService _patchService;
    /// <summary>
    /// Last reported inside value for each geofence Id. An Id that is missing here always produces
    /// a patch on the next fix.
    /// </summary>
    private readonly ConcurrentDictionary<int, bool> _patchStates;
    private IFusedLocationProviderClient? _client;
    /// <summary>
    /// The list last applied to the location client. It stays null until an update succeeds, and
    /// ToPatchAsync produces nothing while it is null.
    /// </summary>
    private GeofenceListViewModel? _previousState;

    public GeolocationService(InstanceProvider instanceProvider, LoggerProvider loggerProvider, PatchService patchService)
    {
        _instanceProvider = instanceProvider;
        _logger = loggerProvider.For(nameof(GeolocationService));
        _patchService = patchService;
        _patchStates = new ConcurrentDictionary<int, bool>();
    }

    public async Task IntentAsync(Intent intent)
    {
        var result = LocationResult.ExtractResult(intent);

        if (result is null)
        {
            return;
        }

        var patches = await ToPatchAsync(result).ConfigureAwait(false);

        _patchService.RunAsync(patches).Track();
    }

    public async Task UpdateAsync(GeofenceListViewModel? state)
    {
        var context = _instanceProvider.Get<Context>();

        if (context is null)
        {
            await _logger.DebugAsync(nameof(UpdateAsync), new { Message = "NoContext" }).ConfigureAwait(false);

            return;
        }

        // Unchanged means the same count and an IsSame match in the previous list for every new
        // item. A null list counts as empty, so null versus empty is unchanged. Example: previous
        // [A] and new [A with radius +1] differ.
        var isSame = (state?.Items.Count ?? 0) == (_previousState?.Items.Count ?? 0)
                  && (state?.Items.All(item => _previousState?.Items.Any(item.IsSame) ?? false) ?? true);

        if (isSame)
        {

            await _logger.DebugAsync(nameof(UpdateAsync), new { Message = "NoChange" }).ConfigureAwait(false);

            return;
        }

        // The same request code and target every time, with UpdateCurrent, reuse one
        // PendingIntent, so the remove call cancels updates registered earlier. Mutable lets the
        // location service attach its result to the intent.
        var pendingIntent = PendingIntent.GetService(
            context,
            RequestCode,
            new Intent(context, typeof(GeofenceComponent)),
            PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent
        );

        try
        {
            await _logger.DebugAsync(nameof(UpdateAsync), new { Message = "Update" }).ConfigureAwait(false);

            _client ??= LocationServices.GetFusedLocationProviderClient(context);

            // Existing updates are always removed first. With a null or empty list nothing is
            // requested again, which ends tracking.
            await _client.RemoveLocationUpdatesAsync(pendingIntent).ConfigureAwait(false);

            if (state is not null && state.Items.Count > 0)
            {
                // The values are in milliseconds: a 10-minute interval, a 5-minute fastest
                // interval and batching for up to 15 minutes.
                var request = new LocationRequest.Builder(Priority.PriorityBalancedPowerAccuracy, 10 * 60000)
                    .SetMinUpdateIntervalMillis(5 * 60000)
                    .SetMaxUpdateDelayMillis(15 * 60000)
                    .Build();

                await _client.RequestLocationUpdatesAsync(request, pendingIntent).ConfigureAwait(false);
            }

            // Clearing the states makes the next fix report every geofence in the new list.
            _patchStates.Clear();
            _previousState = state;
        }
        catch (global::Android.Gms.Common.Apis.ApiException ex) when (ex.StatusCode is LocationSettingsStatusCodes.ResolutionRequired)
        {
            // On either settings error, _previousState keeps its old value, so a later call with
            // the same list tries the registration again.
            await _logger.DebugAsync(nameof(UpdateAsync), new { Message = "Failed_6" }).ConfigureAwait(false);
        }
        catch (global::Android.Gms.Common.Apis.ApiException ex) when (ex.StatusCode is LocationSettingsStatusCodes.SettingsChangeUnavailable)
        {
            await _logger.DebugAsync(nameof(UpdateAsync), new { Message = "Failed_8502" }).ConfigureAwait(false);
        }
    }

    private async Task<IReadOnlyCollection<GroupMemberPatchModel>> ToPatchAsync(LocationResult @event)
    {
        var patches = new List<GroupMemberPatchModel>();

        await ToPatchAsync(@event, patches).ConfigureAwait(false);

        return patches;
    }

    private async Task ToPatchAsync(LocationResult @event, ICollection<GroupMemberPatchModel> patches)
    {
        if (_previousState is null)
        {
            await _logger.DebugAsync(nameof(ToPatchAsync), new { Message = "NoState" }).ConfigureAwait(false);

            return;
        }

        foreach (var geofence in _previousState.Items)
        {
            var location = new Location(string.Empty) { Latitude = geofence.Latitude, Longitude = geofence.Longitude };
            var distance = Math.Max(0.0f, @event.LastLocation.DistanceTo(location));
            var accuracy = Math.Max(0.0f, @event.LastLocation.Accuracy);
            // Accuracy, capped at 2000 m, is taken off the distance, so an imprecise fix counts as
            // inside sooner. Example: distance 350 m, accuracy 100 m, radius 300 m gives 250 ≤
            // 300, so inside.
            var isInside = Math.Max(0.0f, distance - Math.Min(accuracy, 2000.0f)) <= geofence.Radius;
            // A change is either the first fix seen for this Id or a value that differs from the
            // stored one.
            var isChange = !_patchStates.TryGetValue(geofence.Id, out var wasInside) || isInside != wasInside;
            var eventData = new EventData(geofence.Id, accuracy, geofence.Radius, isInside, isChange);

            await _logger.DebugAsync(nameof(ToPatchAsync), eventData).ConfigureAwait(false);

            if (isChange)
            {
                patches.Add(new GroupMemberPatchModel { Id = geofence.Id, Available = isInside });
                _patchStates.AddOrUpdate(geofence.Id, _ => isInside, (_, _) => isInside);
            }
        }
    }

    private record EventData(int Id, float Accuracy, float Radius, bool IsInside, bool IsChange);
}
