using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Features.Notifications.Services;
using Android.App;
using Android.Content;
using System.Text.Json.Nodes;

namespace App.Platform.Android.Features.Notifications.Handlers;

/// <summary>
/// Реализует обработку событий уведомлений с помощью сервиса будильника и интерфейса обработчика событий.
/// </summary>
internal sealed class NotificationEventHandler(AlarmService alarmService, InstanceProvider instanceProvider) : IEventHandler
{
	/// <summary>
	/// Обрабатывает асинхронное событие на основе предоставленного имени и dataNode.
	/// </summary>
	/// <param name="name"> Имя события, которое следует обработать. </param>
	/// <param name="node"> Дополнительные данные JSON, связанные с событием. </param>
	public Task<object?>? EventAsync(string name, JsonNode? node)
	{
		return name switch
		{
			"notification.removeAllAsync" => RemoveAllAsync(),
			_ => null
		};
	}

	/// <summary>
	/// Удаляет все уведомления и останавливает службу будильника.
	/// </summary>
	/// <returns>Задача, представляющая асинхронную операцию.</returns>
	private Task<object?>? RemoveAllAsync()
	{
		// The alarm sound is stopped before notifications are cleared.
		alarmService.Stop();
		(instanceProvider.Get<Context>()?.GetSystemService(Context.NotificationService) as NotificationManager)?.CancelAll();
		// Returning null, like an unknown name, gives the caller no task to await.
		return null;
	}
}
