/*
 * Registers the Android analytics and file-system logging providers as singletons. Each can be
 * resolved through its core interface or as its concrete type, and both routes share one instance.
 */
using App.Core.Features.Logging.Interfaces;
using App.Platform.Android.Features.Logging.Providers;
using Autofac;

namespace App.Platform.Android.Features.Logging;

internal sealed class LoggingModule : Module
{
    #region Methods

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<AnalyticsProvider>().As<IAnalyticsProvider>().AsSelf().SingleInstance();
        builder.RegisterType<FileSystemProvider>().As<IFileSystemProvider>().AsSelf().SingleInstance();
    }

    #endregion
}
