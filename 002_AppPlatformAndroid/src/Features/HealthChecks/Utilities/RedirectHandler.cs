/*
 * Sends the user out of the app, either to the app's store listing through the MAUI launcher or to
 * this app's system details settings page.
 */
using Android.Content;
using Microsoft.Maui.ApplicationModel;
using Uri = Android.Net.Uri;

namespace App.Platform.Android.Features.HealthChecks.Utilities;

internal static class RedirectHandler
{
    #region Methods

    public static async Task<bool> OpenPlayStoreAsync()
    {
        var uri = "https://play.google.com/store/apps/details?id=com.dalrarix.moonshine";

        // Returns false without opening anything when no installed app can handle the link.
        if (await Launcher.CanOpenAsync(uri).ConfigureAwait(false) is false) return false;

        await Launcher.OpenAsync(uri).ConfigureAwait(false);

        return true;
    }

    public static bool OpenSettings(Context? context)
    {
        // NewTask is required to start an activity from a non-Activity Context, and ClearTask
        // opens the settings page in a fresh task. A null Context opens nothing.
        context?.StartActivity(new Intent("android.settings.APPLICATION_DETAILS_SETTINGS")
            .SetData(Uri.Parse("package:" + context.PackageName))
            .SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask));

        // Always false, even when the page opens, so callers can return it directly as "not
        // granted yet".
        return false;
    }

    #endregion
}
