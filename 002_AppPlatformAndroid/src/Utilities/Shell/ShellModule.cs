/*
 * Registers the shell handler as an IEventHandler for the page bridge, plus FocusService and
 * SplashService as singletons, so MainActivity and the handler share one splash state.
 */
using Autofac;
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Utilities.Shell.Handlers;
using App.Platform.Android.Utilities.Shell.Services;

namespace App.Platform.Android.Utilities.Shell;

internal sealed class ShellModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ShellEventHandler>().As<IEventHandler>().SingleInstance();
        builder.RegisterType<FocusService>().AsSelf().SingleInstance();
        builder.RegisterType<SplashService>().AsSelf().SingleInstance();
    }
}
