/*
 * Registers the data event handler in Autofac as one shared instance exposed as an IEventHandler.
 */
using App.Core.Features.Data.Handlers;
using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Core.Features.Data;

internal sealed class DataModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<DataEventHandler>()
            .As<IEventHandler>()
            .SingleInstance();
    }
}
