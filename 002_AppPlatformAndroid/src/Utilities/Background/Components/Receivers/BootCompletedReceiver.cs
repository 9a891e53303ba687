/*
 * On device boot, stores the application context and then synchronously runs the
 * foreground-service decision, labelling its log line with this receiver's name.
 */
using Android.App;
using Android.Content;
using App.Core.Utilities;
using App.Platform.Android.Utilities.Background.Components.Extensions;

namespace App.Platform.Android.Utilities.Background.Components.Receivers;

[BroadcastReceiver(Exported = false), IntentFilter([Intent.ActionBootCompleted])]
internal sealed class BootCompletedReceiver : BroadcastReceiver
{

    public override void OnReceive(Context? context, Intent? intent)
    {

        // Try
        Native.TryInvoke(() =>
        {

            context.RegisterInstance();

            // Foreground
            context.RegisterBackgroundAsync(nameof(BootCompletedReceiver)).Wait();

        });

    }

}
