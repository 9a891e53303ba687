/*
 * Registers the Azure event handler and the Azure service with Autofac as single instances, so the
 * container shares one of each.
 */
using App.Core.Features.Azure.Handlers;
using App.Core.Features.Azure.Services;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.Azure;

internal sealed class AzureModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<AzureEventHandler>().As<IEventHandler>().SingleInstance();

        builder.RegisterType<AzureService>().AsSelf().SingleInstance();
    }
}
