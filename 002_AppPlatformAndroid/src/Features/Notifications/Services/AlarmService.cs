using App.Core.Utilities.Dependencies.Providers;
using Android.Content;
using Android.Media;
using System.Collections.Concurrent;

namespace App.Platform.Android.Features.Notifications.Services;

/// <summary>
/// Управляет функциональностью сигнализации с помощью медиаплееров.
/// </summary>
internal sealed class AlarmService
{
	private readonly InstanceProvider _instanceProvider;
	private readonly ConcurrentBag<MediaPlayer> _mediaPlayers;

	/// <summary>
	/// Инициализирует новый экземпляр класса <see cref="AlarmService"/>.
	/// </summary>
	/// <param name="instanceProvider">Провайдер экземпляров, используемый для получения системных служб.</param>
	public AlarmService(InstanceProvider instanceProvider)
	{
		_instanceProvider = instanceProvider;
		_mediaPlayers = new ConcurrentBag<MediaPlayer>();
	}

	/// <summary>
	/// Запускает воспроизведение аудио с помощью <see cref="MediaPlayer"/>.
	/// </summary>
	public void Start()
	{
		var context = _instanceProvider.Get<Context>();
		if (context == null)
		{
			return;
		}

		var audioManager = AudioManager.FromContext(context);
		if (audioManager == null)
		{
			return;
		}

		// The alarm stream is raised to its maximum volume before every play.
		audioManager.SetStreamVolume(global::Android.Media.Stream.Alarm, audioManager.GetStreamMaxVolume(global::Android.Media.Stream.Alarm), 0);
		var mediaPlayer = new MediaPlayer();
		mediaPlayer.SetAudioAttributes(CreateAudioAttributes());
		// The sound is loaded synchronously from a raw resource of the app package.
		mediaPlayer.SetDataSource(context, global::Android.Net.Uri.Parse("android.resource://com.example.moonshine/raw/push"));
		mediaPlayer.Prepare();
		mediaPlayer.Start();
		// Earlier players are stopped only after the new one starts, so at most one stays in the
		// bag.
		Stop();
		_mediaPlayers.Add(mediaPlayer);
	}

	/// <summary>
	/// Останавливает все звуковые каналы <see cref="MediaPlayer"/> и освобождает ресурсы.
	/// </summary>
	public void Stop()
	{
		while (_mediaPlayers.TryTake(out var mediaPlayer))
		{
			// Each player is stopped, released and disposed exactly once, because TryTake removes
			// it from the bag.
			mediaPlayer.Stop();
			mediaPlayer.Release();
			mediaPlayer.Dispose();
		}
	}

	/// <summary>
	/// Создает атрибуты аудио для воспроизведения аудио в конкретном контексте с помощью <see cref="MediaPlayer"/>.
	/// </summary>
	private static AudioAttributes? CreateAudioAttributes()
	{
		return new AudioAttributes.Builder()
			.SetContentType(AudioContentType.Sonification)?
			.SetUsage(AudioUsageKind.Alarm)?.Build();
	}
}
