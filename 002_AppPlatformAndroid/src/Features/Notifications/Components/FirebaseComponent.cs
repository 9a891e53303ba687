/*
 * Receives Firebase Cloud Messaging callbacks as an exported Android service. On creation it
 * registers itself as an instance, then Configure creates the app's three notification channels
 * and deletes every other channel that has an id. A data message with message and metadata starts
 * the alarm service and posts an alert notification that opens MainActivity with that metadata. A
 * plain notification payload posts to the message channel, a message carrying a token goes to the
 * base class, and a new token triggers a forced update run.
 */
using Android.App;
using Android.Content;
using App.Core.Features.Devices.Services;
using App.Core.Resources;
using App.Core.Utilities;
using App.Core.Utilities.Dependencies;
using App.Platform.Android.Features.Notifications.Services;
using App.Platform.Android.Utilities.Background.Components.Extensions;
using Firebase.Messaging;

namespace App.Platform.Android.Features.Notifications.Components;

[Service(Exported = true)]
[IntentFilter(["com.google.firebase.MESSAGING_EVENT"])]
internal sealed class FirebaseComponent : FirebaseMessagingService
{
    #region Constants

    /// <summary>
    /// Android keeps a channel's user settings under its id, so these ids act as stable keys, and
    /// Configure deletes any channel whose id is not one of these three.
    /// </summary>
    private const string AlertChannelId = "8b7491b4-1b63-493b-986c-fd34b4c410eb";
    private const string MessageChannelId = "355c0a83-8b77-40c1-b47c-e114681ed436";
    private const string SystemChannelId = "c25d0fae-f0a4-4d32-92d2-a789bff7efd5";

    #endregion

    #region Methods

    public static void Configure(Context? context)
    {
        var alertName = Language.Get("AndroidChannelAlert");
        var alertChannel = new NotificationChannel(AlertChannelId, alertName, NotificationImportance.Max)
        {
            LockscreenVisibility = NotificationVisibility.Public
        };
        alertChannel.EnableVibration(true);
        // Passing null clears the channel sound, so alerts vibrate without a sound.
        alertChannel.SetSound(null, null);

        var messageName = Language.Get("AndroidChannelMessage");
        var messageChannel = new NotificationChannel(MessageChannelId, messageName, NotificationImportance.High)
        {
            LockscreenVisibility = NotificationVisibility.Public
        };
        messageChannel.EnableVibration(true);

        var systemName = Language.Get("AndroidChannelSystem");
        var systemChannel = new NotificationChannel(SystemChannelId, systemName, NotificationImportance.Default);
        systemChannel.SetShowBadge(false);
        systemChannel.SetSound(null, null);

        var notificationManager = NotificationManager.FromContext(context);

        // Recreating an existing channel updates its name but keeps the user's importance and
        // sound choices, so changes to those settings reach only channels that do not exist yet.
        notificationManager?.CreateNotificationChannel(alertChannel);
        notificationManager?.CreateNotificationChannel(messageChannel);
        notificationManager?.CreateNotificationChannel(systemChannel);

        var notificationChannels = notificationManager?.NotificationChannels ?? [];

        // Any channel with another id is removed; channels with a null id are left alone.
        foreach (var channel in notificationChannels
            .Where(channel => channel.Id is not (null or AlertChannelId or MessageChannelId or SystemChannelId)))
            notificationManager?.DeleteNotificationChannel(channel.Id);
    }

    public override void OnCreate()
    {
        Native.TryInvoke(() =>
        {
            InstanceExtensions.RegisterInstance(this);

            Configure(this);
        });
    }

    public override void OnMessageReceived(RemoteMessage message)
    {
        Native.TryInvoke(() =>
        {
            // Milliseconds modulo int.MaxValue give a non-negative int, used both as the
            // notification id and as the PendingIntent request code, so each notification gets its
            // own intent; for example, 2147483650 ms gives 3. Two messages within the same
            // millisecond share an id, and the second replaces the first.
            var notificationId = (int)(DateTimeOffset.Now.ToUnixTimeMilliseconds() % int.MaxValue);

            // The checks run in order: a token key wins over message data, and a message with none
            // of these keys and no notification body shows nothing.
            if (message.Data.ContainsKey("token"))
            {
                base.OnMessageReceived(message);
            }
            else if (message.Data.ContainsKey("message") && message.Data.ContainsKey("metadata"))
            {
                Dependency.Resolve<AlarmService>().Start();

                // ClearTop with SingleTop reuses a running MainActivity, which receives this
                // intent as a new intent instead of being recreated. The event and metadata extras
                // tell it which kind of notification was tapped.
                var intent = new Intent(this, typeof(MainActivity))
                    .SetAction(Intent.ActionMain)
                    .SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop)
                    .PutExtra("event", "alert")
                    .PutExtra("metadata", message.Data["metadata"]);

                // The alert channel's importance applies here, and PendingIntents must declare
                // mutability on Android 12 and later, hence Immutable.
                var notification = new Notification.Builder(this, AlertChannelId)
                    .SetAutoCancel(true)
                    .SetContentIntent(PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.Immutable)!)
                    .SetContentText(message.Data["message"])
                    .SetSmallIcon(Resource.Drawable.ic_notification)
                    .Build();

                NotificationManager.FromContext(this)?.Notify(notificationId, notification);
            }
            else if (!string.IsNullOrEmpty(message.GetNotification()?.Body))
            {
                var intent = new Intent(this, typeof(MainActivity))
                    .SetAction(Intent.ActionMain)
                    .SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop)
                    .PutExtra("event", "message");

                var notification = new Notification.Builder(this, MessageChannelId)
                    .SetAutoCancel(true)
                    .SetContentIntent(PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.Immutable)!)
                    .SetContentText(message.GetNotification()!.Body)
                    .SetSmallIcon(Resource.Drawable.ic_notification)
                    .Build();

                NotificationManager.FromContext(this)?.Notify(notificationId, notification);
            }
        });
    }

    public override void OnNewToken(string token)
    {
        // Wait blocks the service callback until the forced update run finishes.
        Native.TryInvoke(() => Dependency.Resolve<UpdateService>()
            .RunAsync(UpdateType.Forced).Wait());
    }

    #endregion
}
