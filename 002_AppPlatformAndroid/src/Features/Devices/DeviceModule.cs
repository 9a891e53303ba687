/*
 * Registers DeviceProvider in the Autofac container as one shared instance, resolvable both
 * through IDeviceProvider and as its own type.
 */
using App.Core.Features.Devices.Interfaces;
using App.Platform.Android.Features.Devices.Providers;
using Autofac;

namespace App.Platform.Android.Features.Devices;

internal sealed class DeviceModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<DeviceProvider>().As<IDeviceProvider>().AsSelf().SingleInstance();
    }
}
