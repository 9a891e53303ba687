using Android.Media;
using DalraRix.AudioServer.Client.Interfaces;

namespace App.Platform.Android.Features.PushToTalk.Connectors;

/// <summary>
/// Обрабатывает воспроизведение аудио для полученных аудиофрагментов, воспроизводимых через динамик устройства.
/// </summary>
internal sealed class AudioConnectorReceiver : IDisposable, IAudioReceiver
{
	private readonly AudioTrack _audio;
	private bool _isDisposed;

	/// <summary>
	/// Инициализирует новый экземпляр класса <see cref="AudioConnectorReceiver"/> и настраивает воспроизведение аудио.
	/// </summary>
	public AudioConnectorReceiver()
	{
		// Voice-call usage and stream type route playback like a phone call, matching the
		// in-communication mode set by AudioConnector.
		const AudioUsageKind audioUsageType = AudioUsageKind.VoiceCommunication;
		var audioAttributes = new AudioAttributes.Builder()?
			.SetContentType(AudioContentType.Speech)?
			.SetLegacyStreamType(global::Android.Media.Stream.VoiceCall)?
			.SetUsage(audioUsageType)?.Build();

		const ChannelOut channelOut = ChannelOut.Mono;

		const Encoding audioEncoding = Encoding.Pcm8bit;
		// Playback is 8 kHz mono 8-bit, so one byte is one sample: 8000 bytes make one second.
		const int sampleRateInHz = 8 * 1000;
		var audioFormat = new AudioFormat.Builder()?.SetChannelMask(channelOut)?.SetEncoding(audioEncoding)?.SetSampleRate(sampleRateInHz)?.Build();
		// Buffer size 2 with stream mode; the track is started at once so writes play as they
		// arrive.
		_audio = new AudioTrack(audioAttributes, audioFormat, 2, AudioTrackMode.Stream, AudioManager.AudioSessionIdGenerate);
		_audio.Play();
	}

	/// <summary>
	/// Воспроизводит полученный аудиофрагмент через динамик.
	/// </summary>
	/// <param name="chunk">Аудиофрагмент для воспроизведения.</param>
	public void Receive(byte[] chunk)
	{
		if (_isDisposed)
		{
			return;
		}

		// Blocking write holds the caller until the track accepts the whole chunk, pacing delivery
		// to the playback rate.
		_audio.Write(chunk, 0, chunk.Length, WriteMode.Blocking);
	}

	/// <summary>
	/// Финализатор.
	/// </summary>
	~AudioConnectorReceiver()
	{
		Dispose(false);
	}

	/// <summary>
	/// Удаляет ресурсы, занятые объектом AudioConnectorReceiver.
	/// Освобождает аудиоресурсы и гарантирует, что метод Dispose может быть вызван несколько раз.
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
			// The track is stopped, then released.
			_audio.Stop();
			_audio.Release();
		}

		_isDisposed = true;
	}
}
