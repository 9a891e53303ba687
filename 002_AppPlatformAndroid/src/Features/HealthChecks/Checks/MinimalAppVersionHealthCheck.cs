/*
 * Passes when the installed package version is at least the minimum version named in the token
 * validation result. A null validation or a blank minimum counts as met. CanRequest is false.
 * RequestAsync opens the store listing and returns that call's result.
 */
using System.Threading.Tasks;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Versioning;
using App.Core.Utilities.Versioning.Interfaces;
using App.Platform.Android.Features.HealthChecks.Utilities;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class MinimalAppVersionHealthCheck : IHealthCheck
{
    public MinimalAppVersionHealthCheck(TokenService tokenService, IVersionProvider versionProvider)
    {
        _tokenService = tokenService;
        _versionProvider = versionProvider;
    }

    public PermissionType PermissionType => PermissionType.MinimalAppVersion;

    public async Task<PermissionDataModel> CheckAsync()
        => new()
        {
            Type = PermissionType,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = true,
            CanRequest = false
        };
    public async Task<bool> IsEnabledAsync()
    {
        var validation = await _tokenService.ValidateAsync().ConfigureAwait(false);
        // Example: minimum "2.1.0" and package "2.0.5" give GreaterOrEqual false, so the check
        // fails. A blank minimum short-circuits to true, so validation is dereferenced only when
        // it holds a value.
        return string.IsNullOrWhiteSpace(validation?.MinimalAppVersion)
            || VersionComparer.GreaterOrEqual(_versionProvider.GetPackageVersion(), validation.MinimalAppVersion);
    }
    public async Task<bool> RequestAsync()
        => await RedirectHandler.OpenPlayStoreAsync().ConfigureAwait(false);

    private readonly TokenService _tokenService;
    private readonly IVersionProvider _versionProvider;
}
