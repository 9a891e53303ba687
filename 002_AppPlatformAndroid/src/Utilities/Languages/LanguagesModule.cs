/*
 * Adds LanguageEventHandler as one of the IEventHandler singletons that WebViewMessageHandler
 * receives as a collection.
 */
using Autofac;
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Utilities.Languages.Handlers;

namespace App.Platform.Android.Utilities.Languages;

internal sealed class LanguagesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LanguageEventHandler>().As<IEventHandler>().SingleInstance();
    }
}
