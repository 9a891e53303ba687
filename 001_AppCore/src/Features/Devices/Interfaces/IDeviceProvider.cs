/*
 * Platform source for the device model, the manufacturer name and a token string.
 */
using App.Core.Features.Devices.Apis.Models;

namespace App.Core.Features.Devices.Interfaces;

public interface IDeviceProvider
{
    Task<PushDeviceViewModel> GetAsync();

    string GetManufacturer();

    Task<string> GetTokenAsync();
}
