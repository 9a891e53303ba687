/*
 * Registers the geofence feature and its Android services in Autofac as single instances, so every
 * resolve shares one object and its state for the container's lifetime.
 */
using App.Platform.Android.Features.Geofences.Services;
using Autofac;

namespace App.Platform.Android.Features.Geofences;

internal sealed class GeofenceModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<GeofenceFeature>().AsSelf().SingleInstance();
        builder.RegisterType<GeofencingService>().AsSelf().SingleInstance();
        builder.RegisterType<GeolocationService>().AsSelf().SingleInstance();
        builder.RegisterType<PatchService>().AsSelf().SingleInstance();
    }
}
