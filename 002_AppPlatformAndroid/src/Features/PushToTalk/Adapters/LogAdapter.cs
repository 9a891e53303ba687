using App.Core.Features.Logging.Providers;
using DalraRix.AudioServer.Client.Interfaces;

namespace App.Platform.Android.Features.PushToTalk.Adapters;

/// <summary>
/// Реализует интерфейс ILogReceiver клиента аудиосервера, который передает сообщения центральному поставщику журналов.
/// </summary>
internal sealed class LogAdapter(LoggerProvider loggerProvider) : ILogReceiver
{
	/// <summary>
	/// Записывает сообщение об ошибке с использованием центрального поставщика журналов.
	/// </summary>
	/// <param name="source"> Источник сообщения об ошибке. </param>
	/// <param name="message"> Текст сообщения об ошибке. </param>
	public void LogError(string source, string message)
	{
		// Waiting blocks the audio client's thread until the log entry is written.
		loggerProvider.For(source).ErrorAsync(new Exception(message)).Wait();
	}

	/// <summary>
	/// Записывает диагностическое сообщение с использованием центрального поставщика журналов.
	/// </summary>
	/// <param name="source"> Источник диагностического сообщения. </param>
	/// <param name="message"> Текст диагностического сообщения. </param>
	public void LogTrace(string source, string message)
	{
		// Trace messages go to the debug level and also block until written.
		loggerProvider.For(source).DebugAsync(message).Wait();
	}
}
