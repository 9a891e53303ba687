/*
 * Registers StorageProvider with Autofac as one shared instance that resolves as IStorageProvider
 * and as its concrete type.
 */
using App.Platform.Android.Features.Data.Providers;

using Autofac;

namespace App.Platform.Android.Features.Data;

internal sealed class DataModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<StorageProvider>()
            .As<Core.Features.Data.Interfaces.IStorageProvider>()
            .AsSelf()
            .SingleInstance();
    }
}
