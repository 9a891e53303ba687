/*
 * After the app package is replaced, stores the application context and synchronously reruns the
 * foreground-service decision, labelling its log line with this receiver's name.
 */
using Android.App;
using Android.Content;
using App.Core.Utilities;
using App.Platform.Android.Utilities.Background.Components.Extensions;

namespace App.Platform.Android.Utilities.Background.Components.Receivers;

[BroadcastReceiver(Exported = false), IntentFilter([Intent.ActionMyPackageReplaced])]
internal sealed class MyPackageReplacedReceiver : BroadcastReceiver
{

    public override void OnReceive(Context? context, Intent? intent)
    {

        // Try
        Native.TryInvoke(() =>
        {

            context.RegisterInstance();

            // Foreground
            context.RegisterBackgroundAsync(nameof(MyPackageReplacedReceiver)).Wait();

        });

    }

}
