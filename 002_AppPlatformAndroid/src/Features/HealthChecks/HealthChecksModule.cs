/*
 * Registers the Android health-check event handler and eleven IHealthCheck implementations with
 * Autofac, each as a single shared instance. All checks are registered under the same interface.
 * Resolving IEnumerable<IHealthCheck> returns the full set in registration order, while resolving
 * a single IHealthCheck returns the last one, RecommendedAppVersionHealthCheck.
 */
using App.Core.Features.HealthChecks.Interfaces;
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Features.HealthChecks.Checks;
using App.Platform.Android.Features.HealthChecks.Handlers;
using Autofac;

namespace App.Platform.Android.Features.HealthChecks;

internal sealed class HealthChecksModule : Module
{
    #region Methods

    protected override void Load(ContainerBuilder builder)
    {
        // The handler is exposed only as IEventHandler, so it is reached through the event
        // dispatch rather than by its concrete type.
        builder.RegisterType<HealthCheckEventHandler>()
            .As<IEventHandler>()
            .SingleInstance();

        // Each check is created once, so any state it holds lasts as long as the container; the
        // order of these registrations is also the order in which the checks are enumerated.
        builder.RegisterType<BackgroundServiceHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<BatteryOptimizationHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<LocationBasicHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<LocationSystemHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<MicrophoneHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<MinimalAppVersionHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<NetworkBasicHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<NetworkDataSaverHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<NotificationBasicHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<NotificationChannelHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();

        builder.RegisterType<RecommendedAppVersionHealthCheck>()
            .As<IHealthCheck>()
            .SingleInstance();
    }

    #endregion
}
