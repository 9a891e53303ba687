using App.Platform.Android.Features.PushToTalk.Adapters;
using DalraRix.AudioServer.Client;
using DalraRix.AudioServer.Client.Interfaces;
using DalraRix.AudioServer.Client.Packets;
using DalraRix.AudioServer.Core.Extensions;
using DalraRix.AudioServer.Core.Interfaces;
using DalraRix.AudioServer.Core.Packets.Interfaces;
using System.Net.WebSockets;

namespace App.Platform.Android.Features.PushToTalk.Connectors;

/// <summary>
/// Управляет связью с сервером, обрабатывая как входящие, так и исходящие соединения.
/// Настраивает соединения, аудиопоток и управление событиями.
/// </summary>
internal sealed class ServerConnector : IDisposable, IEventReceiver, IProcessorAsync
{
	private readonly AudioConnector _audioConnector;
	private readonly AudioConnectorReceiver _audioReceiver;
	private readonly AudioConnectorRecorder _audioRecorder;
	private readonly CancellationTokenSource _cts;
	private readonly EventAdapter _eventAdapter;
	private readonly LogAdapter _logAdapter;
	private readonly Uri _uri;
	private bool _isDisconnected;
	private bool _isDisposed;

	/// <summary>
	/// Инициализирует новый экземпляр класса <see cref="ServerConnector"/>, настраивая соединения.
	/// Запускает аудиопроцессоры и процесс для обработки событий.
	/// </summary>
	/// <param name="context">Контекст, используемый для настройки аудиосоединения.</param>
	/// <param name="eventAdapter">Адаптер для обработки событий аудиосервера, таких как подключение, отключение и изменения состояния.</param>
	/// <param name="logAdapter"> Адаптер для регистрации событий клиента (не сервера) при обработке.</param>
	/// <param name="uri"> URI для подключения к серверу. </param>
	public ServerConnector(global::Android.Content.Context context, EventAdapter eventAdapter, LogAdapter logAdapter, Uri uri)
	{
		// Audio routing is set up before the receiver and recorder start, so playback and capture
		// begin in communication mode.
		_audioConnector = new AudioConnector(context);
		_audioReceiver = new AudioConnectorReceiver();
		_audioRecorder = new AudioConnectorRecorder();
		_cts = new CancellationTokenSource();
		_eventAdapter = eventAdapter;
		_logAdapter = logAdapter;
		_uri = uri;

		// The reconnect loop starts immediately in the background.
		this.StartBackgroundProcessor(_cts.Token);
	}

	/// <summary>
	/// Устанавливает, включен ли процесс записи звука в клиенте аудиосервера.
	/// </summary>
	public bool IsEnabled
	{
		set => _audioRecorder.IsEnabled = value;
	}

	/// <summary>
	/// Обрабатывает входящие пакеты от сервера, обрабатывая события, такие как подключение, отключение или изменения состояния.
	/// Передает пакеты адаптеру событий для публикации.
	/// </summary>
	/// <param name="packet">Пакет для обработки.</param>
	public void Receive(IPacket packet)
	{
		if (_isDisposed)
		{
			return;
		}

		// A server disconnect flags the loop to drop the socket and reconnect.
		if (packet is BasicDisconnect)
		{
			_isDisconnected = true;
		}

		_eventAdapter.Receive(packet);
	}

	/// <summary>
	/// Запускает процесс соединения с сервером, обновляя соединение.
	/// Обрабатывает аудиопроцессоры и циклически проверяет, должен ли соединение оставаться или закрываться.
	/// </summary>
	/// <returns>Задача, представляющая асинхронную операцию.</returns>
	public async Task ProcessAsync()
	{
		while (!_isDisposed)
		{
			try
			{
				// The first attempt is immediate; after a disconnect each retry waits 500 ms.
				await Task.Delay(_isDisconnected ? 500 : 0, _cts.Token).ConfigureAwait(false);
				using var socket = new ClientWebSocket();
				using var connectCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
				// A connect attempt that takes longer than 2.5 seconds is cancelled and reported
				// as a disconnect.
				connectCts.CancelAfter(2500);
				await socket.ConnectAsync(_uri, connectCts.Token).ConfigureAwait(false);
				_isDisconnected = false;
				using var client = new AudioClient(_audioReceiver, this, _logAdapter, socket);

				// The recorder sends through the newest client; this reference is not cleared when
				// that client is disposed.
				_audioRecorder.Client = client;

				while (!_isDisconnected)
				{
					if (_isDisposed)
					{
						break;
					}

					// The connection is held open and checked every 500 ms for a disconnect or
					// disposal.
					await Task.Delay(500, _cts.Token).ConfigureAwait(false);
				}
			}
			catch (OperationCanceledException)
			{
				if (_isDisposed)
				{
					break;
				}

				// Timeouts and socket failures are published as a disconnect to the web view, then
				// the loop retries.
				Receive(new BasicDisconnect());
			}
			catch (WebSocketException)
			{
				if (_isDisposed)
				{
					break;
				}

				Receive(new BasicDisconnect());
			}
			catch (Exception e)
			{
				// Other errors are only logged, and the loop retries without announcing a
				// disconnect.
				_logAdapter.LogError(nameof(ServerConnector), e.ToString());
			}
		}
	}

	/// <summary>
	/// Финализация.
	/// </summary>
	~ServerConnector()
	{
		Dispose(false);
	}

	/// <summary>
	/// Удаляет ресурсы, используемые объектом <see cref="ServerConnector"/>, отменяет операции и очищает подключенные аудиокомпоненты.
	/// Гарантирует, что ресурсы будут корректно удалены при уничтожении объекта.
	/// </summary>
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		if (disposing && !_isDisposed)
		{
			// Marked disposed before cancelling, so the woken reconnect loop ends; cancelling
			// first wakes its delays before the audio parts are torn down.
			_isDisposed = true;
			_cts.Cancel();

			_audioRecorder.Dispose();
			_audioReceiver.Dispose();
			_audioConnector.Dispose();
		}

		_isDisposed = true;
	}
}
