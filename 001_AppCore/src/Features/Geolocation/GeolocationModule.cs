/*
 * Registers the geolocation event handler in Autofac as one shared instance exposed as an
 * IEventHandler.
 */
using App.Core.Features.Geolocation.Handlers;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.Geolocation;

internal sealed class GeolocationModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<GeolocationEventHandler>()
            .As<IEventHandler>()
            .SingleInstance();
    }
}
