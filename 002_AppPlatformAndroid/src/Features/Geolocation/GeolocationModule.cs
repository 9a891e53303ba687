/*
 * Registers the Android location provider as the only IGeolocationProvider, shared as one instance
 * so its lazily created client is reused.
 */
using App.Core.Features.Geolocation.Interfaces;
using App.Platform.Android.Features.Geolocation.Providers;
using Autofac;

namespace App.Platform.Android.Features.Geolocation;

internal sealed class GeolocationModule : Module
{
    protected override void Load(ContainerBuilder builder)
        => builder.RegisterType<GeolocationProvider>()
            .As<IGeolocationProvider>()
            .SingleInstance();
}
