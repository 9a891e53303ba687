using Android.Media;

namespace App.Platform.Android.Features.PushToTalk.Extensions;

/// <summary>
/// Предоставляет методы расширения для объекта <see cref="AudioRecord"/> для чтения аудиоданных.
/// </summary>
internal static class AudioRecordExtensions
{
	/// <summary>
	/// Асинхронно считывает аудиоданные в указанный буфер, пока буфер не будет полностью заполнен или чтение не останется.
	/// </summary>
	/// <param name="stream">Аудиопоток, из которого нужно прочитать.</param>
	/// <param name="buffer">Буфер, в который должны быть считаны данные.</param>
	public static async Task<int> AllAsync(this AudioRecord stream, byte[] buffer)
	{
		var currentCount = 0;
		var currentOffset = 0;
		var remainingCount = buffer.Length;

		do
		{
			// A read can return fewer bytes than requested, so the loop keeps filling from the
			// current offset.
			var count = await stream.ReadAsync(buffer, currentOffset, remainingCount).ConfigureAwait(false);

			// Zero bytes or a negative error code from the read ends the loop early and returns
			// the partial count.
			if (count <= 0)
			{
				return currentCount;
			}

			currentCount += count;
			currentOffset += count;
			remainingCount -= count;
		} while (currentCount != buffer.Length);

		// Here the count equals the buffer length, for example 128 for a 128-byte buffer.
		return currentCount;
	}
}
