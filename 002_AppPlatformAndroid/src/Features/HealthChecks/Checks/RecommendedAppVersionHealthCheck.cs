/*
 * Passes when the installed package version is at least the recommended version in the token
 * validation result. A null validation or a blank recommendation counts as met. Unlike the
 * minimum-version check, CanRequest is true. RequestAsync opens the store listing and returns that
 * call's result.
 */
using System.Threading.Tasks;
using App.Core.Features.HealthChecks;
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Versioning;
using App.Core.Utilities.Versioning.Interfaces;
using App.Platform.Android.Features.HealthChecks.Utilities;

namespace App.Platform.Android.Features.HealthChecks.Checks;

internal sealed class RecommendedAppVersionHealthCheck : IHealthCheck
{
    public RecommendedAppVersionHealthCheck(TokenService tokenService, IVersionProvider versionProvider)
    {
        _tokenService = tokenService;
        _versionProvider = versionProvider;
    }

    public PermissionType PermissionType => PermissionType.RecommendedAppVersion;

    public async Task<PermissionDataModel> CheckAsync()
        => new()
        {
            Type = PermissionType,
            IsEnabled = await IsEnabledAsync().ConfigureAwait(false),
            ShowRationale = true,
            CanRequest = true
        };
    public async Task<bool> IsEnabledAsync()
    {
        var validation = await _tokenService.ValidateAsync().ConfigureAwait(false);
        // Example: recommended "3.0" and package "2.9" fail, while package "3.0" passes because
        // the comparison is inclusive. A blank value short-circuits before validation is
        // dereferenced.
        return string.IsNullOrWhiteSpace(validation?.RecommendedAppVersion)
            || VersionComparer.GreaterOrEqual(_versionProvider.GetPackageVersion(), validation.RecommendedAppVersion);
    }
    public async Task<bool> RequestAsync()
        => await RedirectHandler.OpenPlayStoreAsync().ConfigureAwait(false);

    private readonly TokenService _tokenService;
    private readonly IVersionProvider _versionProvider;
}
