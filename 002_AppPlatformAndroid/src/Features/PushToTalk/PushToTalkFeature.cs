using App.Core.Utilities.Dependencies.Providers;
using App.Platform.Android.Features.PushToTalk.Adapters;
using App.Platform.Android.Features.PushToTalk.Connectors;

namespace App.Platform.Android.Features.PushToTalk;

/// <summary>
/// Представляет функцию Push-To-Talk (PTT), которая обеспечивает связь с серверной службой для потоковой передачи аудио.
/// </summary>
internal sealed class PushToTalkFeature
{
	/// <summary>
	/// Адаптер событий.
	/// </summary>
	private readonly EventAdapter _eventAdapter;

	/// <summary>
	/// Провайдер экземпляров.
	/// </summary>
	private readonly InstanceProvider _instanceProvider;

	/// <summary>
	/// Адаптер журналов.
	/// </summary>
	private readonly LogAdapter _logAdapter;

	/// <summary>
	/// Объект, используемый для синхронизации доступа.
	/// </summary>
	private readonly object _syncRoot;

	/// <summary>
	/// Экземпляр соединителя.
	/// </summary>
	private ServerConnector? _connector;

	/// <summary>
	/// Инициализирует новый экземпляр класса <see cref="PushToTalkFeature"/>.
	/// </summary>
	/// <param name="eventAdapter">Адаптер для обработки событий аудиосервера, таких как подключение, отключение и изменения состояния.</param>
	/// <param name="instanceProvider">Провайдер, используемый для получения экземпляров объектов, таких как <see cref = "Activity"/>.</param>
	/// <param name="logAdapter">Адаптер для журналирования событий клиента аудиосервера.</param>
	public PushToTalkFeature(EventAdapter eventAdapter, InstanceProvider instanceProvider, LogAdapter logAdapter)
	{
		_eventAdapter = eventAdapter;
		_instanceProvider = instanceProvider;
		_logAdapter = logAdapter;
		_syncRoot = new object();
	}

	/// <summary>
	/// Обрабатывает состояние кнопки PTT (Push-to-Talk) для включения или отключения передачи аудио.
	/// </summary>
	/// <param name="isEnabled">Указывает, будет ли включена функция Push-to-Talk.</param>
	public void Button(bool isEnabled)
	{
		lock (_syncRoot)
		{
			// Before Connect or after Disconnect there is no connector, and a button press is
			// silently ignored.
			if (_connector == null)
			{
				return;
			}

			_connector.IsEnabled = isEnabled;
		}
	}

	/// <summary>
	/// Подключается к серверу с помощью указанного идентификатора канала и отображаемого имени.
	/// </summary>
	/// <param name="channelId"> Идентификатор канала для подключения. </param>
	/// <param name="displayName">Отображаемое имя пользователя при подключении.</param>
	public void Connect(string channelId, string displayName)
	{
		lock (_syncRoot)
		{
			// Connecting needs a live activity for the audio context and the screen flag, so a
			// missing one fails the whole call.
			var activity = _instanceProvider.Get<global::Android.App.Activity>() ?? throw new Java.Lang.Exception("Activity is null");
			// The channel id and display name are inserted into the address as given, without
			// escaping.
			var uri = new Uri(new Uri(Environment.GetEnvironmentVariable("AUDIO_SERVER_URL") is { Length: > 0 } server ? server : "wss://audioserver.example"), $"/ws/v1/lannera/{channelId}?name={displayName}");
			// A repeated Connect disposes the previous connector first, so only one server
			// connection and one microphone recorder exist at a time.
			_connector?.Dispose();
			_connector = new ServerConnector(activity, _eventAdapter, _logAdapter, uri);
			// Window flags must be changed on the UI thread; the screen stays on while connected.
			activity.RunOnUiThread(() => { activity.Window?.AddFlags(global::Android.Views.WindowManagerFlags.KeepScreenOn); });
		}
	}

	/// <summary>
	/// Отключается от сервера.
	/// </summary>
	public void Disconnect()
	{
		lock (_syncRoot)
		{
			// Disconnect tolerates a missing activity and still tears down the connector.
			var activity = _instanceProvider.Get<global::Android.App.Activity>();
			activity?.RunOnUiThread(() => { activity.Window?.ClearFlags(global::Android.Views.WindowManagerFlags.KeepScreenOn); });
			_connector?.Dispose();
			_connector = null;
		}
	}
}
