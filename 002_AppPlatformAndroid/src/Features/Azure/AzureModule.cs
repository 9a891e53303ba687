/*
 * Registers AzureProvider with Autofac as one shared instance that resolves both through
 * IAzureProvider and as its concrete type.
 */
using App.Core.Features.Azure.Interfaces;
using App.Platform.Android.Features.Azure.Providers;

using Autofac;

namespace App.Platform.Android.Features.Azure;

internal sealed class AzureModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<AzureProvider>()
            .As<IAzureProvider>()
            .AsSelf()
            .SingleInstance();
    }
}
