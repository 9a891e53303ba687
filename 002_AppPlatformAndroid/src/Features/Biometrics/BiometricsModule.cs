/*
 * Registers BiometricsProvider with Autofac as one shared instance that resolves only through
 * IBiometricsProvider, not as its concrete type.
 */
using App.Core.Features.Biometrics.Interfaces;
using App.Platform.Android.Features.Biometrics.Providers;

using Autofac;

namespace App.Platform.Android.Features.Biometrics;

internal sealed class BiometricsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<BiometricsProvider>()
            .As<IBiometricsProvider>()
            .SingleInstance();
    }
}
