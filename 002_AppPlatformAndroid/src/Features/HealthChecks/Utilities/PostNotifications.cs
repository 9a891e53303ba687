/*
 * Adapts the MAUI permission base class to Android's notification posting permission, which exists
 * only from API level 33 (Tiramisu). Below that level no runtime permission is declared, the
 * status is always granted and a rationale is always reported.
 */
using Android.OS;
using AndroidX.Core.App;
using Microsoft.Maui.ApplicationModel;

namespace App.Platform.Android.Features.HealthChecks.Utilities;

internal sealed class PostNotifications : Permissions.BasePlatformPermission
{
    #region Properties

    public override (string AndroidPermission, bool IsRuntime)[] RequiredPermissions =>
        OperatingSystem.IsAndroidVersionAtLeast(33)
            ? [(global::Android.Manifest.Permission.PostNotifications, true)]
            : [];

    #endregion

    #region Methods

    public override async Task<PermissionStatus> CheckStatusAsync()
    {
#pragma warning disable CA1416
        return Build.VERSION.SdkInt is < BuildVersionCodes.Tiramisu
            ? PermissionStatus.Granted
            : await base.CheckStatusAsync();
#pragma warning restore CA1416
    }

    public override bool ShouldShowRationale()
    {
        // On API 33 and above, the answer comes from the current Activity, which must exist when
        // this runs.
        return !OperatingSystem.IsAndroidVersionAtLeast(33)
            || ActivityCompat.ShouldShowRequestPermissionRationale(Microsoft.Maui.ApplicationModel.Platform.CurrentActivity!,
                global::Android.Manifest.Permission.PostNotifications);
    }

    #endregion
}
