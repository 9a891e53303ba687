/*
 * Registers one shared EventService, resolvable both as IEventService and as the concrete type
 * that FocusService and MainActivity use.
 */
using Autofac;
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Utilities.Events.Services;

namespace App.Platform.Android.Utilities.Events;

internal sealed class EventsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<EventService>().As<IEventService>().AsSelf().SingleInstance();
    }
}
