/*
 * Each scope allows retries for 30 seconds from its creation and waits one second between
 * attempts. A caller that checks CanRetry after each wait therefore gets roughly 30 tries.
 */
using App.Core.Utilities.Background.Interfaces;

namespace App.Platform.Android.Utilities.Background.Providers;

public class RetryProvider : IRetryProvider
{

    public IRetryProviderScope CreateScope()
    {
        return new RetryProviderScope();
    }

}

public sealed class RetryProviderScope : IRetryProviderScope
{

    private readonly DateTime _startTime = DateTime.UtcNow;

    private readonly TimeSpan _totalTime = TimeSpan.FromSeconds(30);

    public bool CanRetry => DateTime.UtcNow - _startTime <= _totalTime;

    public async Task WaitAsync()
    {
        await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
    }

}
