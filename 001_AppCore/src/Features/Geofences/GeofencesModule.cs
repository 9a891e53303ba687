/*
 * Registers GeofencesService in Autofac as one shared instance resolved by its own type.
 */
using App.Core.Features.Geofences.Services;
using Autofac;

namespace App.Core.Features.Geofences;

internal sealed class GeofencesModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<GeofencesService>()
            .AsSelf()
            .SingleInstance();
    }
}
