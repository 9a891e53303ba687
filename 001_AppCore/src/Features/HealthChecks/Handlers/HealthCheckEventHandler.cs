/*
 * Routes three health check events from the page: checking every applicable permission, requesting
 * the one permission named in the event body, and reporting the device manufacturer.
 * HealthChecksService and the device provider do the work.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using App.Core.Features.Devices.Interfaces;
using App.Core.Features.HealthChecks.Services;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;

namespace App.Core.Features.HealthChecks.Handlers;

/// <summary>
/// Event body for "healthCheck.requestAsync", naming the permission to request.
/// </summary>
internal sealed class PermissionRequest
{
    [JsonPropertyName("permissionType")]
    public PermissionType PermissionType { get; set; }
}

internal sealed class HealthCheckEventHandler : IEventHandler
{
    private readonly IDeviceProvider _deviceProvider;
    private readonly HealthChecksService _healthChecksService;

    public HealthCheckEventHandler(IDeviceProvider deviceProvider, HealthChecksService healthChecksService)
    {
        _deviceProvider = deviceProvider;
        _healthChecksService = healthChecksService;
    }

    public Task<object> EventAsync(string name, JsonNode node)
    {
        // Names that match none of these return null rather than a task.
        return name switch
        {
            "healthCheck.checkAllAsync" => CheckAllAsync()
                .AsEvent(),
            "healthCheck.requestAsync" => RequestAsync(node.FromJson<PermissionRequest>())
                .AsEvent(),
            "healthCheck.getManufacturerAsync" => GetManufacturerAsync()
                .AsEvent(),
            _ => null
        };
    }

    private async Task<IEnumerable<PermissionDataModel>> CheckAllAsync()
    {
        return await _healthChecksService.CheckAllAsync().ConfigureAwait(false);
    }

    private Task<string> GetManufacturerAsync()
    {
        return Task.FromResult(_deviceProvider.GetManufacturer());
    }

    /// <summary>
    /// The service returns false when no health check is registered for the requested type.
    /// </summary>
    private async Task<bool> RequestAsync(PermissionRequest request)
    {
        return await _healthChecksService.RequestAsync(request.PermissionType).ConfigureAwait(false);
    }
}
