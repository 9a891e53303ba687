/*
 * Registers the background feature with Autofac. Two event handlers are registered as
 * IEventHandler. The retry and stop providers are registered as themselves and as their core
 * interfaces. BackgroundService is registered as itself. Every registration is a single instance.
 */
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Utilities.Background.Handlers;
using App.Platform.Android.Utilities.Background.Providers;
using App.Platform.Android.Utilities.Background.Services;
using Autofac;

namespace App.Platform.Android.Utilities.Background;

internal sealed class BackgroundModule : Module
{

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<BackgroundHandler>()
               .As<IEventHandler>()
               .SingleInstance();

        builder.RegisterType<EventWatchHandler>()
               .As<IEventHandler>()
               .SingleInstance();

        // Registering with both AsSelf and As makes the concrete type and the interface resolve to
        // the same singleton.
        builder.RegisterType<RetryProvider>()
               .AsSelf()
               .As<Core.Utilities.Background.Interfaces.IRetryProvider>()
               .SingleInstance();

        builder.RegisterType<StopProvider>()
               .AsSelf()
               .As<Core.Utilities.Background.Interfaces.IStopProvider>()
               .SingleInstance();

        builder.RegisterType<BackgroundService>()
               .AsSelf()
               .SingleInstance();
    }

}
