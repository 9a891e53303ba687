/*
 * Answers the "devices.getTokenAsync" event by returning the device token from the device
 * provider; the event body is ignored.
 */
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using App.Core.Features.Devices.Interfaces;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Features.Devices.Handlers;

internal sealed class DevicesEventHandler : IEventHandler
{
    private readonly IDeviceProvider _deviceProvider;

    public DevicesEventHandler(IDeviceProvider deviceProvider)
    {
        _deviceProvider = deviceProvider;
    }

    public Task<object> EventAsync(string name, JsonNode node)
    {
        // Unknown event names return null instead of a task.
        return name switch
        {
            "devices.getTokenAsync" => GetTokenAsync()
                .AsEvent(),
            _ => null
        };
    }

    private async Task<string> GetTokenAsync()
    {
        return await _deviceProvider.GetTokenAsync().ConfigureAwait(false);
    }
}
