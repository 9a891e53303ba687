/*
 * One permission check: its type, its current state, an enabled flag and a request.
 */
namespace App.Core.Features.HealthChecks.Interfaces;

public interface IHealthCheck
{
    PermissionType PermissionType { get; }

    Task<PermissionDataModel> CheckAsync();
    Task<bool> IsEnabledAsync();
    Task<bool> RequestAsync();
}
