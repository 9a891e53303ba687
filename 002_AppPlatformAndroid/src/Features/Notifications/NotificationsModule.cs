using App.Core.Utilities.Events.Interfaces;
using Autofac;

namespace App.Platform.Android.Features.Notifications;

using Handlers;
using Services;

/// <summary>
/// Представляет модуль Autofac для регистрации компонентов, связанных с уведомлениями.
/// Регистрирует компонент NotificationEventHandler для обработки событий уведомлений.
/// </summary>
internal sealed class NotificationsModule : Module
{
	/// <summary>
	/// Загружает компоненты Autofac для модуля.
	/// Регистрирует обработчики и сервисы событий уведомлений для жизненного цикла.
	/// </summary>
	/// <param name="builder"> Построитель контейнера, используемый для регистрации компонентов. </param>
	protected override void Load(ContainerBuilder builder)
	{
		// The handler and alarm service are singletons, so Stop from the handler reaches the
		// players started by the same service.
		builder.RegisterType<NotificationEventHandler>().As<IEventHandler>().SingleInstance();
		builder.RegisterType<AlarmService>().AsSelf().SingleInstance();
	}
}
