/*
 * Base class for services that cannot be bound and that run in the foreground. OnBind returns
 * null. BindForegroundService posts an ongoing notification on the system channel; tapping it
 * opens MainActivity with the extra "event" set to "backgroundService".
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using App.Core.Resources;

namespace App.Platform.Android.Utilities.Background.Components.Abstracts;

internal abstract class BackgroundComponent : Service
{

    public override IBinder? OnBind(Intent? intent)
    {
        return null;
    }

    /// <summary>
    /// foregroundId is both the notification id and the PendingIntent request code, so each
    /// subclass needs its own value.
    /// </summary>
    protected void BindForegroundService(int foregroundId, ForegroundService? foregroundType)
    {

        var intent = new Intent(this, typeof(MainActivity)).SetAction(Intent.ActionMain)
                                                           .SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop)
                                                           .PutExtra("event", "backgroundService");

        var notification = new Notification.Builder(this, Constants.ChannelSystemId)
                          .SetCategory(Notification.CategoryService)
                          .SetContentIntent(PendingIntent.GetActivity(this, foregroundId, intent, PendingIntentFlags.Immutable))
                          .SetContentText(Language.Get("ForegroundNotification"))
                          .SetSmallIcon(Resource.Drawable.ic_notification)
                          .SetOngoing(true)
                          .Build();

        // The overload that takes a type is used only on API 29 and later, and only when a type is
        // given.
        if (OperatingSystem.IsAndroidVersionAtLeast(29) && foregroundType.HasValue)
        {
            StartForeground(foregroundId, notification, foregroundType.Value);
        }
        else
        {
            StartForeground(foregroundId, notification);
        }

    }

}
