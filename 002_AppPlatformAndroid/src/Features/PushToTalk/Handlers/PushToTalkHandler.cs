using App.Core.Features.PushToTalk;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;
using System.Text.Json.Nodes;

namespace App.Platform.Android.Features.PushToTalk.Handlers;

/// <summary>
/// Обработчик событий Push-to-Talk (PTT), обеспечивающий подключение к серверу, отключение и обработку состояния PTT.
/// </summary>
internal sealed class PushToTalkHandler(PushToTalkFeature feature) : IEventHandler
{
	/// <summary>
	/// Асинхронно обрабатывает PTT-событие на основе заданного имени и данных.
	/// </summary>
	/// <param name="name">Имя обрабатываемого события.</param>
	/// <param name="node"> Дополнительные данные JSON, связанные с событием. </param>
	public Task<object?>? EventAsync(string name, JsonNode? node)
	{
		return name switch
		{
			"pushToTalk.buttonAsync" => ButtonAsync(node!.FromJson<ChangeRequest>()!).AsEvent(),
			"pushToTalk.connectAsync" => ConnectAsync(node!.FromJson<ConnectRequest>()!).AsEvent(),
			"pushToTalk.disconnectAsync" => DisconnectAsync().AsEvent(),
			_ => null
		};
	}

	/// <summary>
	/// Обрабатывает действие кнопки PTT (Push-to-Talk) для включения или отключения PTT.
	/// </summary>
	/// <param name="model">Указывает, будет ли включена функция Push-to-Talk.</param>
	private Task<object?> ButtonAsync(ChangeRequest model)
	{
		// The feature calls are synchronous, so each handler returns an already completed task
		// with a null result.
		feature.Button(model.IsEnabled);
		return Task.FromResult<object?>(null);
	}

	/// <summary>
	/// Подключается к серверу по указанному идентификатору канала и отображаемому имени.
	/// </summary>
	/// <param name="model"> Модель запроса на подключение, содержащая идентификатор канала и отображаемое имя. </param>
	private Task<object?> ConnectAsync(ConnectRequest model)
	{
		feature.Connect(model.ChannelId, model.DisplayName);
		return Task.FromResult<object?>(null);
	}

	/// <summary>
	/// Отключается от сервера.
	/// </summary>
	private Task<object?> DisconnectAsync()
	{
		feature.Disconnect();
		return Task.FromResult<object?>(null);
	}
}
