/*
 * Autofac module that registers the logging types, each as one shared instance for the container's
 * lifetime; LoggerEventHandler is exposed only as IEventHandler, so it is resolved through that
 * interface.
 */
using App.Core.Features.Logging.Handlers;
using App.Core.Features.Logging.Providers;
using App.Core.Features.Logging.Services;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.Logging;

internal sealed class LoggingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
            builder.RegisterType<LoggerEventHandler>()
              .As<IEventHandler>()
              .SingleInstance();

            builder.RegisterType<LoggerProvider>()
              .AsSelf()
              .SingleInstance();

            builder.RegisterType<LoggerService>()
              .AsSelf()
              .SingleInstance();
    }
}
