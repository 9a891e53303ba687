/*
 * Runs an async callback repeatedly on a background task until disposed. Construction starts the
 * loop, which waits the start delay and then alternates between calling the callback and waiting
 * the interval. Disposal cancels the token, and the cancellation exceptions that follow are
 * swallowed.
 */
using App.Core.Utilities;
using App.Core.Utilities.Extensions;

namespace App.Platform.Android.Utilities.Background;

internal sealed class AsyncTicker : IDisposable
{
    private readonly CancellationTokenSource _cts;
    private readonly Func<Task> _handleAsync;
    private readonly TimeSpan _interval;
    private readonly TimeSpan _startTimeout;

    private bool _isDisposed;
    
    public AsyncTicker(Func<Task> handleAsync, TimeSpan interval, TimeSpan startTimeout)
    {
        _cts = new();
        _handleAsync = handleAsync;
        _interval = interval;
        _startTimeout = startTimeout;
        
        Task.Run(RunAsync).Track();
    }
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (!disposing || _isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _cts.Cancel();
    }

    private async Task RunAsync() => await Native.TryInvokeAsync(async () =>
    {
        try
        {
            await Task.Delay(_startTimeout, _cts.Token).ConfigureAwait(false);
            while (!_cts.IsCancellationRequested)
            {
                await TickAsync().ConfigureAwait(false);
                // The interval counts from the end of each callback, so a 2 s handler with a 5 s
                // interval runs every 7 s.
                await Task.Delay(_interval, _cts.Token).ConfigureAwait(false);
            }
        }
        catch
        {
            // _isDisposed is set before cancelling, so any exception after disposal, including the
            // cancelled delay, ends the loop quietly; earlier ones are rethrown.
            if (_isDisposed)
            {
                return;
            }
            
            throw;
        }
    }).ConfigureAwait(false);

    private async Task TickAsync() => await Native.TryInvokeAsync(async () =>
    {
        try
        {
            await _handleAsync.Invoke().ConfigureAwait(false);
        }
        catch
        {
            if (_isDisposed)
            {
                return;
            }

            throw;
        }
    }).ConfigureAwait(false);
    
    ~AsyncTicker()
    {
        // Does nothing, since Dispose acts only when disposing is true.
        Dispose(false);
    }
}
