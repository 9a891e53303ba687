using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Features.PushToTalk.Adapters;
using App.Platform.Android.Features.PushToTalk.Handlers;
using Autofac;

namespace App.Platform.Android.Features.PushToTalk;

/// <summary>
/// Представляет модуль Autofac, в котором регистрируются и настраиваются компоненты Push-to-Talk.
/// </summary>
internal sealed class PushToTalkModule : Module
{
	/// <summary>
	/// Загружает компоненты и регистрации Autofac для функциональности Push-to-Talk.
	/// </summary>
	/// <param name="builder"> Построитель контейнера, используемый для регистрации компонентов. </param>
	protected override void Load(ContainerBuilder builder)
	{
		// Both adapters are singletons, so every connector created by the feature publishes
		// through the same event and log instances.
		builder.RegisterType<EventAdapter>().AsSelf().SingleInstance();
		builder.RegisterType<LogAdapter>().AsSelf().SingleInstance();
		// The feature holds the current connector, so it must be a single instance shared by all
		// callers.
		builder.RegisterType<PushToTalkFeature>().AsSelf().SingleInstance();
		builder.RegisterType<PushToTalkHandler>().As<IEventHandler>().SingleInstance();
	}
}
