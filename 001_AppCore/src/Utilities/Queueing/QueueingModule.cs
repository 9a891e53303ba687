/*
 * Registers QueueService as one shared instance, so all callers feed the same queue.
 */
using Autofac;

using App.Core.Utilities.Queueing.Services;

namespace App.Core.Utilities.Queueing;

internal sealed class QueueingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<QueueService>().AsSelf().SingleInstance();
    }
}
