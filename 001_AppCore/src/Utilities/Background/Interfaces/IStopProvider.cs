/*
 * Contract that validates a Refit API response asynchronously.
 */
using Refit;

namespace App.Core.Utilities.Background.Interfaces;

public interface IStopProvider
{
    Task ValidateResponseAsync(IApiResponse response);
}
