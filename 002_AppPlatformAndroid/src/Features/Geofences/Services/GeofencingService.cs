/*
 * Keeps the device's registered geofences in step with a list of geofence items, and turns
 * geofence transitions into availability patches. UpdateAsync compares each new list with the last
 * one registered. When they differ, it removes the geofences bound to one pending intent aimed at
 * GeofenceComponent and adds the new items under that same intent. IntentAsync decodes a delivered
 * intent into patches for PatchService. The geofencing client is created on first use and reused.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using App.Core.Features.Geofences.Apis.Models;
using App.Core.Features.Logging;
using App.Core.Features.Logging.Providers;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Features.Geofences.Components;

namespace App.Platform.Android.Features.Geofences.Services;

internal sealed class GeofencingService
{
    private readonly InstanceProvider _instanceProvider;
    private readonly Logger _logger;
    private readonly PatchService _patchService;
    private IGeofencingClient? _client = null;
    /// <summary>
    /// The last list registered without error. Null means nothing is registered, or a fresh
    /// registration is needed.
    /// </summary>
    private GeofenceListViewModel? _previousState = null;

    public GeofencingService(
        InstanceProvider instanceProvider,
        LoggerProvider loggerProvider,
        PatchService patchService)
    {
        _instanceProvider = instanceProvider;
        _logger = loggerProvider.For(nameof(GeofencingService));
        _patchService = patchService;
    }

    public async Task IntentAsync(Intent? intent)
    {
        var events = GeofencingEvent.FromIntent(intent);
        if (events is null)
            return;

        // An error event, e.g. when location is turned off, names no geofences, and the geofences
        // are gone: forgetting the registered list lets the next update add them again.
        if (events.HasError)
        {
            _previousState = null;
            return;
        }

        var patches = await ToPatchAsync(events).ConfigureAwait(false);
        // The patches are started but not awaited here, so IntentAsync can return before they
        // finish.
        _patchService.RunAsync(patches).Track();
    }

    public async Task UpdateAsync(GeofenceListViewModel? state)
    {
        var context = _instanceProvider.Get<Context>();
        if (context is not { })
        {
            await _logger.DebugAsync(nameof(UpdateAsync), new { Reason = "NoContext" }).ConfigureAwait(false);
            return;
        }

        // The list counts as unchanged when the counts match and every new item equals some
        // previous item on Id, Remark, coordinates and radius. If both lists are null, 0 == 0 and
        // the null state yields true, so nothing is done. If the previous list is null and the new
        // one has two items, 0 != 2 and the update runs.
        if (((state?.Items.Count ?? 0) == (_previousState?.Items.Count ?? 0)) &&
            (state?.Items.All(item => _previousState?.Items.Any(x => x.Id == item.Id && x.Remark == item.Remark && x.Latitude == item.Latitude && x.Longitude == item.Longitude && x.Radius == item.Radius) ?? false) ?? true))
        {
            await _logger.DebugAsync(nameof(UpdateAsync), new { Reason = "NoChange" }).ConfigureAwait(false);
            return;
        }
        
        // Using the same request code and component each time yields the same pending intent.
        // Removing by it therefore clears the earlier registration. Mutable lets Play services
        // fill in the event details.
        var pendingIntent = PendingIntent.GetService(
            context,
            Constants.IntentGeofences,
            new Intent(context, typeof(GeofenceComponent)),
            PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);

        try
        {
            await _logger.DebugAsync(nameof(UpdateAsync), new { Reason = "Update" }).ConfigureAwait(false);

            _client ??= LocationServices.GetGeofencingClient(context);
            // Removing first makes the add a replacement. A null or empty state stops here,
            // leaving no geofences registered.
            await _client.RemoveGeofencesAsync(pendingIntent).ConfigureAwait(false);
            if (state is { } && state.Items.Count > 0)
            {
                var geofences = state.Items.Select(ToGeofence).ToList();
                var request = new GeofencingRequest.Builder()
                    .AddGeofences(geofences)
                    .Build();

                await _client.AddGeofencesAsync(request, pendingIntent).ConfigureAwait(false);
            }

            // This is recorded only after both calls succeed, so a failure leaves the old list as
            // the comparison base.
            _previousState = state;
        }
        catch (ApiException apiException) when (apiException.StatusCode == GeofenceStatusCodes.GeofenceNotAvailable)
        {
            // Only the geofence-not-available status is swallowed. Any other API error reaches the
            // caller.
            await _logger.DebugAsync(nameof(UpdateAsync), new { Reason = "Failed_1000" }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The request id is the item Id as text, which ToPatchAsync parses back. The geofence never
    /// expires and fires on both enter and exit.
    /// </summary>
    private static IGeofence ToGeofence(GeofenceItemViewModel model)
    {
        return new GeofenceBuilder()
            .SetCircularRegion(
                model.Latitude,
                model.Longitude,
                model.Radius)
            .SetExpirationDuration(Geofence.NeverExpire)
            .SetRequestId(model.Id.ToString())
            .SetTransitionTypes(Geofence.GeofenceTransitionEnter | Geofence.GeofenceTransitionExit)
            .Build();
    }

    private async Task<IReadOnlyCollection<GroupMemberPatchModel>> ToPatchAsync(GeofencingEvent @event)
    {
        var patches = new List<GroupMemberPatchModel>();
        await ToPatchAsync(@event, patches).ConfigureAwait(false);

        return patches;
    }

    private async Task ToPatchAsync(GeofencingEvent @event, ICollection<GroupMemberPatchModel> patches)
    {
        foreach (var geofence in @event.TriggeringGeofences)
        {
            // Request ids that are not integers produce no patch.
            if (!int.TryParse(geofence.RequestId, out var id))
                continue;

            // One event carries a single transition for all its geofences. Enter gives Available
            // true, and exit gives false.
            var isInside = (@event.GeofenceTransition & Geofence.GeofenceTransitionEnter) != 0;
            var data = new EventData(Id: id, IsInside: isInside);
            await _logger.DebugAsync("ToPatchAsync", data).ConfigureAwait(false);
            patches.Add(new GroupMemberPatchModel
            {
                Id = id,
                Available = isInside
            });
        }
    }

    private record EventData(int Id, bool IsInside);
}
