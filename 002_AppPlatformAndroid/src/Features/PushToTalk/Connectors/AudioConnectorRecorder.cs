using Android.Media;
using App.Core.Features.PushToTalk.Utilities;
using App.Core.Utilities;
using App.Platform.Android.Features.Devices;
using App.Platform.Android.Features.PushToTalk.Extensions;
using DalraRix.AudioServer.Client;
using DalraRix.AudioServer.Core.Extensions;
using DalraRix.AudioServer.Core.Interfaces;
using System.Text.Json.Serialization;

namespace App.Platform.Android.Features.PushToTalk.Connectors;

/// <summary>
/// Перехватывает аудио от микрофона и отправляет его обработанные данные audioClient.
/// </summary>
internal sealed class AudioConnectorRecorder : IDisposable, IProcessorAsync
{
	/// <summary>
	/// Decimation factor: capture at 48 kHz keeping every 6th byte gives 8 kHz, matching the 8 kHz
	/// playback format.
	/// </summary>
	private const int DecimationFactor = 6;

	/// <summary>
	/// Буфер для хранения аудиоданных.
	/// </summary>
	private readonly ByteArrayBuilder _buffer;

	/// <summary>
	/// Source для cancellation token.
	/// </summary>
	private readonly CancellationTokenSource _cts;

	/// <summary>
	/// Статус ресурса.
	/// </summary>
	private bool _isDisposed;

	/// <summary>
	/// Задача, связанная с обработкой буферов.
	/// </summary>
	private Task? _processingTask;

	/// <summary>
	/// Инициализирует новый экземпляр класса <see cref="AudioConnectorRecorder"/>.
	/// Запускает непрерывный фоновый процесс, который записывает аудио и отправляет его обработанные данные audioClient..
	/// </summary>
	public AudioConnectorRecorder()
	{
		_buffer = new ByteArrayBuilder();
		_cts = new CancellationTokenSource();

		// The background processor starts in the constructor, so recording begins as soon as the
		// object exists.
		this.StartBackgroundProcessor(_cts.Token);
	}

	/// <summary>
	/// Получает или задает аудиоклиент, используемый для записанных данных аудио.
	/// </summary>
	[JsonPropertyName("client")]
	public AudioClient? Client { get; set; }

	/// <summary>
	/// Получает или задает значение, указывающее, включена ли запись аудио.
	/// </summary>
	[JsonPropertyName("isEnabled")]
	public bool IsEnabled { get; set; }

	/// <summary>
	/// Обрабатывает запись аудиоданных, включая обработку аудиофрагментов и отправку их на клиент.
	/// </summary>
	/// <returns> Задача, представляющая асинхронную операцию. </returns>
	public Task ProcessAsync()
	{
		return Native.TryInvokeAsync(async () =>
		{
			try
			{
				const AudioSource audioSource = AudioSource.VoiceCommunication;
				const int sampleRateInHz = 48 * 1000;
				const ChannelIn channelConfig = ChannelIn.Mono;
				const Encoding audioFormat = Encoding.Pcm8bit;
				const int bufferSizeInBytes = 128;
				using var audio = new AudioRecord(audioSource, sampleRateInHz, channelConfig, audioFormat, bufferSizeInBytes);
				try
				{
					// ReSharper disable once PossibleNullReferenceException

					audio.StartRecording();

					// Only one buffer-draining task runs; it is restarted only if the previous one
					// has finished.
					if (_processingTask == null || _processingTask.IsCompleted)
					{
						_processingTask = Task.Run(ProcessBufferAsync);
					}

					while (!_cts.IsCancellationRequested)
					{
						var chunk = new byte[bufferSizeInBytes];
						var count = await audio.AllAsync(chunk);
						// Audio is always read from the microphone, but it is buffered only while
						// the button is held.
						if (count != 0 && IsEnabled)
						{
							_buffer.Write(chunk);
						}
					}
				}
				finally
				{
					// Stop is only valid on an initialized recorder; a failed construction skips
					// it.
					if (audio.State == State.Initialized)
					{
						audio.Stop();
					}
				}
			}
			catch (ObjectDisposedException)
			{
				// Disposal during shutdown ends the loop quietly; on an emulator every error is
				// swallowed because recording may not be available there.
				if (DeviceInfo.IsEmulator || _isDisposed || _buffer.IsDisposed)
				{
					// ReSharper disable once RedundantJumpStatement

					return;
				}

				throw;
			}
			catch (OperationCanceledException)
			{
				if (DeviceInfo.IsEmulator || _isDisposed)
				{
					// ReSharper disable once RedundantJumpStatement

					return;
				}

				throw;
			}
			catch (Exception)
			{
				if (DeviceInfo.IsEmulator)
				{
					// ReSharper disable once RedundantJumpStatement

					return;
				}

				throw;
			}
		});
	}

	/// <summary>
	/// Обрабатывает записанные аудиоданные в фоновом режиме, читая их из буфера и отправляя в аудиоклиент.
	/// </summary>
	/// <returns> Задача, представляющая асинхронную операцию. </returns>
	private async Task ProcessBufferAsync()
	{
		try
		{
			const int delay = 16;
			var chunk = new byte[128];
			while (!_cts.IsCancellationRequested)
			{
				// Each pass needs 128 × 6 = 768 buffered bytes to produce one 128-byte output
				// chunk.
				while (_buffer.Length >= chunk.Length * DecimationFactor)
				{
					var output = new byte[chunk.Length];
					var bytes = _buffer.Read(chunk.Length * DecimationFactor);

					// Byte i of the output is byte 6·i of the input, for example bytes 0, 6, 12…
					// down to 762.
					for (var i = 0; i < chunk.Length; i++) output[i] = bytes[i * DecimationFactor];

					// Until a server connection exists, the client is null and chunks are dropped.
					Client?.Send(output);
				}

				// A 16 ms pause keeps the loop from spinning while the buffer fills.
				await Task.Delay(delay).ConfigureAwait(false);
			}
		}
		catch (ObjectDisposedException)
		{
			if (DeviceInfo.IsEmulator || _isDisposed || _buffer.IsDisposed)
			{
				// ReSharper disable once RedundantJumpStatement

				return;
			}

			throw;
		}
		catch (OperationCanceledException)
		{
			if (DeviceInfo.IsEmulator || _isDisposed)
			{
				// ReSharper disable once RedundantJumpStatement

				return;
			}

			throw;
		}
		catch (Exception)
		{
			if (DeviceInfo.IsEmulator)
			{
				// ReSharper disable once RedundantJumpStatement

				return;
			}

			throw;
		}
	}

	/// <summary>
	/// Финализатор для освобождения неуправляемых ресурсов, вызывается при уничтожении объекта.
	/// </summary>
	~AudioConnectorRecorder()
	{
		Dispose(false);
	}

	/// <summary>
	/// Освобождает неуправляемые ресурсы, используемые объектом AudioConnectorRecorder.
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
			// Cancelling first ends both loops; disposing the buffer then makes any pending access
			// throw ObjectDisposedException, which is treated as normal shutdown.
			_cts.Cancel();
			_buffer.Dispose();
		}

		_isDisposed = true;
	}
}
