/*
 * Autofac module that registers the HTTP provider and cache service as single shared instances, so
 * each resolve returns the same object.
 */
using App.Core.Utilities.Apis.Providers;
using App.Core.Utilities.Apis.Services;

using Autofac;

namespace App.Core.Utilities.Apis;

internal sealed class ApisModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // Providers

        builder.RegisterType<HttpProvider>().AsSelf().SingleInstance();

        // Services

        builder.RegisterType<CacheService>().AsSelf().SingleInstance();
    }
}
