/*
 * Sends geofence availability patches to the group members API, retries on failure, and shows a
 * notification when every attempt fails. RunAsync skips empty batches and runs the retry loop
 * through QueueService. Each response goes to the stop provider before it is judged.
 */
using System.Net;
using Android.App;
using Android.Content;
using App.Core.Features.Geofences.Apis;
using App.Core.Features.Geofences.Apis.Models;
using App.Core.Features.Logging;
using App.Core.Features.Logging.Providers;
using App.Core.Resources;
using App.Core.Utilities.Apis.Extensions;
using App.Core.Utilities.Apis.Providers;
using App.Core.Utilities.Background.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Queueing.Services;

namespace App.Platform.Android.Features.Geofences.Services;

internal sealed class PatchService
{
    private readonly IGroupMembersApi _groupMembersApi;
    private readonly InstanceProvider _instanceProvider;
    private readonly Logger _logger;
    private readonly QueueService _queueService;
    private readonly IStopProvider _stopProvider;

    public PatchService(
        InstanceProvider instanceProvider,
        HttpProvider httpProvider,
        LoggerProvider loggerProvider,
        QueueService queueService,
        IStopProvider stopProvider
    )
    {
        _instanceProvider = instanceProvider;
        _groupMembersApi = httpProvider.For<IGroupMembersApi>();
        _logger = loggerProvider.For(nameof(PatchService));
        _queueService = queueService;
        _stopProvider = stopProvider;
    }

    public async Task RunAsync(IReadOnlyCollection<GroupMemberPatchModel> patches)
    {
        if (patches.Count == 0)
        {
            return;
        }

        await _queueService.RunAsync(() => PumpAsync(patches)).ConfigureAwait(false);
    }

    private async Task PumpAsync(IReadOnlyCollection<GroupMemberPatchModel> patches)
    {
        // Counts down from 16 to 0, which gives 17 attempts. Attempt 0 is the last one; after it
        // the code notifies instead of waiting.
        for (var attempt = 16; attempt >= 0; attempt--)
        {
            var beginTime = DateTimeOffset.Now;
            var isLastAttempt = attempt == 0;
            var result = await SendAsync(patches).ConfigureAwait(false);

            if (result)
            {
                await _logger.DebugAsync(nameof(PumpAsync), new { Message = "Success" }).ConfigureAwait(false);

                break;
            }

            if (isLastAttempt)
            {
                var context = _instanceProvider.Get<Context>();

                if (context is not null)
                {
                    ShowFailedNotification(context);
                }

                await _logger.DebugAsync(nameof(PumpAsync), new { Message = "Failure" }).ConfigureAwait(false);
            }
            else
            {
                var endTime = DateTimeOffset.Now;
                var elapsedTime = endTime - beginTime;
                // Attempts start about 18 seconds apart. A send that takes 5 s is followed by a 13
                // s delay, and one that takes more than 18 s by none.
                var delayTime = Math.Max(0, (int)(18000d - elapsedTime.TotalMilliseconds));

                if (delayTime > 0)
                {
                    await Task.Delay(delayTime).ConfigureAwait(false);
                }
            }
        }
    }

    private async Task<bool> SendAsync(IEnumerable<GroupMemberPatchModel> patches)
    {
        var response = await _groupMembersApi.PatchAsync(patches).OrDefault().ConfigureAwait(false);

        await _stopProvider.ValidateResponseAsync(response).ConfigureAwait(false);

        // Unauthorized also counts as done, so it stops the retries. Any other status is logged
        // and returns false.
        if (response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Unauthorized)
        {
            return true;
        }

        await _logger.DebugAsync(nameof(SendAsync), new { response.StatusCode }).ConfigureAwait(false);

        return false;
    }

    private static void ShowFailedNotification(Context context)
    {
        // Millisecond time modulo int.MaxValue gives a non-negative int. It serves as both the
        // notification Id and the request code, so each failure gets its own notification and
        // PendingIntent.
        var notificationId = (int)(DateTimeOffset.Now.ToUnixTimeMilliseconds() % int.MaxValue);
        // SingleTop with ClearTop brings an existing MainActivity to the front instead of stacking
        // a new one.
        var intent = new Intent(context, typeof(MainActivity))
            .SetAction(Intent.ActionMain)
            .SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop)!;

        intent.PutExtra("event", "message");

        var pendingIntent = PendingIntent.GetActivity(
            context,
            notificationId,
            intent,
            PendingIntentFlags.Immutable
        );

        var notification = new Notification.Builder(context, Constants.ChannelMessageId)
            .SetAutoCancel(true)!
            .SetContentIntent(pendingIntent)!
            .SetContentText(Language.Get("GeofenceFailedNotification"))!
            .SetSmallIcon(Resource.Drawable.logo)!
            .Build();

        // If no NotificationManager is available, the notification is silently skipped.
        NotificationManager.FromContext(context)?.Notify(notificationId, notification);
    }
}
