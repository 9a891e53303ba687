/*
 * Refit client that sends a device model by PUT to the devices endpoint.
 */
using App.Core.Features.Devices.Apis.Models;
using Refit;

namespace App.Core.Features.Devices.Apis;

internal interface IDeviceApi
{
    [Put("/api/v1/Devices")]
    Task<IApiResponse> PutAsync(PushDeviceViewModel model);
}
