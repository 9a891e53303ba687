/*
 * Registers the health check event handler as an IEventHandler, and the group members and health
 * checks services as themselves, all as single instances shared across the container.
 */
using App.Core.Features.HealthChecks.Handlers;
using App.Core.Features.HealthChecks.Services;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.HealthChecks;

internal sealed class HealthChecksModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<HealthCheckEventHandler>()
            .As<IEventHandler>()
            .SingleInstance();

        builder.RegisterType<GroupMembersService>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<HealthChecksService>()
            .AsSelf()
            .SingleInstance();
    }
}
