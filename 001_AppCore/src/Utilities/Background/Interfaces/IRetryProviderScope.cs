/*
 * Reports whether retrying is still allowed and provides an awaitable wait.
 */
namespace App.Core.Utilities.Background.Interfaces;

public interface IRetryProviderScope
{
    bool CanRetry { get; }

    Task WaitAsync();
}
