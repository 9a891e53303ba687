/*
 * Registers InstanceProvider as one shared instance, so every resolver sees the same stored
 * objects.
 */
using App.Core.Utilities.Dependencies.Providers;

using Autofac;

namespace App.Core.Utilities.Dependencies;

internal sealed class DependencyModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<InstanceProvider>().AsSelf().SingleInstance();
    }
}
