using Android.Content;
using Android.Media;
using System.Linq;

namespace App.Platform.Android.Features.PushToTalk.Connectors;

/// <summary>
/// Обрабатывает аудиомаршрутизацию (динамик/гарнитура/внешняя акустическая система) и устанавливает связь аудиорежима для приложения. Выполнение очистки с помощью IDisposable.
/// </summary>
internal sealed class AudioConnector : IDisposable
{
	private readonly AudioManager _audioManager;
	private bool _isDisposed;
	private Mode? _previousAudioMode;
	private bool? _previousSpeakerphone;

	/// <summary>
	/// Инициализирует новый экземпляр класса <see cref="AudioConnector"/>.
	/// </summary>
	/// <param name="context">Контекст Android, используемый для доступа к AudioManager.</param>
	public AudioConnector(Context context)
	{
		// Any failure to get the audio manager stops construction of the whole connector.
		_audioManager = AudioManager.FromContext(context) ?? throw new Exception();
		Start();
	}

	/// <summary>
	/// Инициирует управление аудио, устанавливая режим звука и динамик/гарнитуру.
	/// </summary>
	private void Start()
	{
		// The old mode is saved before switching so Stop can put it back.
		_previousAudioMode = _audioManager.Mode;
		_audioManager.Mode = Mode.InCommunication;

		// From API 31 the output is chosen through communication devices; older versions use the
		// speakerphone switch instead.
		if (OperatingSystem.IsAndroidVersionAtLeast(31))
		{
			// If no built-in speaker is listed, the system keeps its default routing.
			var communicationDevice = _audioManager.AvailableCommunicationDevices!.FirstOrDefault(device => device.Type == AudioDeviceType.BuiltinSpeaker); // Встроенный динамик
			if (communicationDevice != null)
			{
				_audioManager.SetCommunicationDevice(communicationDevice);
			}
		}
		else
		{
			_previousSpeakerphone = _audioManager.SpeakerphoneOn;
			_audioManager.SpeakerphoneOn = true;
		}
	}

	/// <summary>
	/// Восстанавливает состояние аудио до предыдущего, восстанавливая исходный аудиорежим и динамик/гарнитуру.
	/// </summary>
	private void Stop()
	{
		if (_previousAudioMode != null)
		{
			_audioManager.Mode = _previousAudioMode.Value;
		}

		// On API 31 and above the device selection is cleared rather than restored to a saved
		// value.
		if (OperatingSystem.IsAndroidVersionAtLeast(31))
		{
			_audioManager.ClearCommunicationDevice();
		}
		else if (_previousSpeakerphone != null)
		{
			_audioManager.SpeakerphoneOn = _previousSpeakerphone.Value;
		}
	}

	/// <summary>
	/// Финализатор для освобождения неуправляемых ресурсов, вызывается при уничтожении объекта.
	/// </summary>
	~AudioConnector()
	{
		Dispose(false);
	}

	/// <summary>
	/// Освобождает неуправляемые ресурсы и выполняет другие задачи очистки.
	/// Вызывает stop() для восстановления аудиорежима и обрабатывает состояние динамика/гарнитуры.
	/// </summary>
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		// Restoring audio state only happens on an explicit Dispose, never from the finalizer,
		// because the audio manager may already be collected.
		if (disposing && !_isDisposed)
		{
			Stop();
		}

		_isDisposed = true;
	}
}
