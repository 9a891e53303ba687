/*
 * Registers two IEventHandler implementations and one shared BiometricsService. One handler
 * answers biometrics requests and the other watches token events, and both receive the same
 * service instance.
 */
using App.Core.Features.Biometrics.Handlers;
using App.Core.Features.Biometrics.Services;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.Biometrics;

internal sealed class BiometricsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<BiometricsEventHandler>().As<IEventHandler>().SingleInstance();

        builder.RegisterType<EventWatchHandler>().As<IEventHandler>().SingleInstance();

        builder.RegisterType<BiometricsService>().AsSelf().SingleInstance();
    }
}
