/*
 * Registers the intent event handler as an IEventHandler and IntentService as itself, each as a
 * single instance, so the handler and other consumers share one queue.
 */
using App.Core.Features.Intents.Handlers;
using App.Core.Features.Intents.Services;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.Intents;

internal sealed class IntentsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<IntentEventHandler>()
            .As<IEventHandler>()
            .SingleInstance();

        builder.RegisterType<IntentService>()
            .AsSelf()
            .SingleInstance();
    }
}
