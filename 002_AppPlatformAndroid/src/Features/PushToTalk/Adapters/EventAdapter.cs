/*
 * Turns audio-server packets into named WebView events and publishes them through EventService.
 * Receive matches each packet by its runtime type and maps it to a fixed "pushToTalk.on..." event
 * name. Status and client packets are wrapped in their JSON view types and converted with
 * ToJsonNode. ServerConnector forwards every packet it receives here, including a BasicDisconnect
 * it creates itself when a connection attempt fails.
 */
using App.Core.Features.PushToTalk.Events;
using App.Core.Utilities.Events;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Utilities.Events.Services;
using DalraRix.AudioServer.Client.Interfaces;
using DalraRix.AudioServer.Client.Packets;
using DalraRix.AudioServer.Core.Packets.Interfaces;
using DalraRix.AudioServer.Core.Packets.Models;

namespace App.Platform.Android.Features.PushToTalk.Adapters;

/// <summary>
/// Представляет адаптер событий аудиосервера, который получает события из аудиосервера и публикует их для обработки с помощью EventService.
/// </summary>
internal sealed class EventAdapter(EventService eventService) : IEventReceiver
{
	/// <summary>
	/// Получает событие аудиосервера по указанному пакету и публикует его.
	/// </summary>
	/// <param name="packet">Пакет с событием аудиосервера.</param>
	public void Receive(IPacket packet)
	{
		// Any packet type not listed here falls through the switch, so no event is sent for it.
		switch (packet)
		{
			// Connect and disconnect packets carry no data, so the event is sent with a name only.
			case BasicConnect:
				eventService.Send(new WebViewEvent
				{
					Name = "pushToTalk.onBasicConnect"
				});
				return;
			case BasicDisconnect:
				eventService.Send(new WebViewEvent
				{
					Name = "pushToTalk.onBasicDisconnect"
				});
				return;
			case BasicStatus basicStatus:
			{
				// The JSON node becomes the event Value, which is how the WebView receives the
				// status fields.
				var value = new BasicStatusJson(basicStatus).ToJsonNode();
				eventService.Send(new WebViewEvent
				{
					Name = "pushToTalk.onBasicStatus",
					Value = value
				});
				return;
			}

			case ClientConnect clientConnect:
			{
				var value = new ClientConnectJson(clientConnect).ToJsonNode();
				eventService.Send(new WebViewEvent
				{
					Name = "pushToTalk.onClientConnect",
					Value = value
				});
				return;
			}

			case ClientDisconnect clientDisconnect:
			{
				var value = new ClientDisconnectJson(clientDisconnect).ToJsonNode();
				eventService.Send(new WebViewEvent
				{
					Name = "pushToTalk.onClientDisconnect",
					Value = value
				});
				return;
			}

			case ClientStatus clientStatus:
			{
				var value = new ClientStatusJson(clientStatus).ToJsonNode();
				eventService.Send(new WebViewEvent
				{
					Name = "pushToTalk.onClientStatus",
					Value = value
				});
				return;
			}
		}
	}
}
