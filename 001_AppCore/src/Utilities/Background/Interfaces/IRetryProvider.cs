/*
 * Factory for retry scopes that report whether to retry and provide a wait.
 */
namespace App.Core.Utilities.Background.Interfaces;

public interface IRetryProvider
{
    IRetryProviderScope CreateScope();
}
