/*
 * Reports and enables the app's own background service as a health check. The state comes straight
 * from the injected BackgroundService, and the rationale and request flags are fixed to true. A
 * request switches the service on when it is off.
 */
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Platform.Android.Utilities.Background.Services;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class BackgroundServiceHealthCheck(BackgroundService backgroundService) : IHealthCheck
{
    #region Properties

    public PermissionType PermissionType => PermissionType.BackgroundService;

    #endregion

    #region Methods

    public async Task<PermissionDataModel> CheckAsync()
    {
        return new PermissionDataModel
        {
            Type = PermissionType.BackgroundService,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = true,
            CanRequest = true
        };
    }

    public Task<bool> IsEnabledAsync()
    {
        return Task.FromResult(backgroundService.IsEnabled);
    }

    public async Task<bool> RequestAsync()
    {
        if (await IsEnabledAsync().ConfigureAwait(false))
            return true;

        // After SetAsync completes, true is returned without re-reading the service state, so
        // callers treat the request as successful from then on.
        await backgroundService.SetAsync(true).ConfigureAwait(false);

        return true;
    }

    #endregion
}
