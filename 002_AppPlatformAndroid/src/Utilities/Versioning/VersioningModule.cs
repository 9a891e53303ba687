/*
 * Registers one VersionProvider, resolvable as IVersionProvider and as itself, the form
 * MainActivity resolves for its startup log.
 */
using Autofac;
using App.Core.Utilities.Versioning.Interfaces;
using App.Platform.Android.Utilities.Versioning.Providers;

namespace App.Platform.Android.Utilities.Versioning;

internal sealed class VersioningModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<VersionProvider>().As<IVersionProvider>().AsSelf().SingleInstance();
    }
}
