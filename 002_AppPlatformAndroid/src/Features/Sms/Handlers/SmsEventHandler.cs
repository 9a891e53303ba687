using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Features.Sms.Services;
using System.Text.Json.Nodes;

namespace App.Platform.Android.Features.Sms.Handlers;

/// <summary>
/// Обработчик событий SMS, обеспечивает обработку входящих событий, связанных с функциональностью SMS, и делегирует соответствующим службам выполнить операции.
/// </summary>
internal sealed class SmsEventHandler(SmsService smsService) : IEventHandler
{
	/// <summary>
	/// Асинхронно обрабатывает указанное событие на основе его имени и данных, связанных с ним.
	/// </summary>
	/// <param name="name"> Имя события, которое следует обработать. </param>
	/// <param name="node"> Дополнительные данные JSON, связанные с событием. </param>
	public Task<object?>? EventAsync(string name, JsonNode? node)
	{
		// Returning null for any other name lets other registered handlers claim the event; only
		// the two sms names are answered here.
		return name switch
		{
			"sms.getHashKeyAsync" => GetHashKeyAsync().AsEvent(),
			"sms.retrieveCodeAsync" => RetrieveCodeAsync().AsEvent(),
			_ => null
		};
	}

	/// <summary>
	/// Асинхронно получает хеш-ключ, используемый для проверки SMS.
	/// </summary>
	private Task<string?> GetHashKeyAsync()
	{
		// The service call is synchronous, so its result is wrapped in a completed task to fit the
		// event contract.
		return Task.FromResult(smsService.GetHashKey());
	}

	/// <summary>
	/// Асинхронно извлекает код, объявленный в входящем SMS-сообщении.
	/// </summary>
	private async Task<string?> RetrieveCodeAsync()
	{
		// ConfigureAwait(false) keeps the continuation off the caller's context, so the result is
		// not tied to the UI thread.
		return await smsService.RetrieveCodeAsync().ConfigureAwait(false);
	}
}
