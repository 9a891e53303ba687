/*
 * Registers the device event handler as a shared IEventHandler, and UpdateService as a single
 * instance resolved by its own type, so every consumer shares one update timer and one last-sent
 * snapshot.
 */
using App.Core.Features.Devices.Handlers;
using App.Core.Features.Devices.Services;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.Devices;

internal sealed class DevicesModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<DevicesEventHandler>()
            .As<IEventHandler>()
            .SingleInstance();
        builder.RegisterType<UpdateService>()
            .AsSelf()
            .SingleInstance();
    }
}
