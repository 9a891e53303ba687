/*
 * A serial work queue. Items run one at a time, in order, on a single background task that the
 * first EnqueueAsync starts. A failing item is logged and the loop moves on to the next.
 * Cancelling through Dispose ends the loop.
 */
using System.Threading.Channels;
using Logger = App.Core.Features.Logging.Logger;

namespace App.Platform.Android.Utilities.Background;

public class WorkerChannel : IDisposable
{

    private readonly Channel<Func<Task>> _channel;

    private readonly Logger _logger;

    private int _isRunning;

    private Task? _workerTask;

    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    public WorkerChannel(Logger logger)
    {
        _channel = Channel.CreateUnbounded<Func<Task>>();
        _logger = logger;
    }

    public async Task EnqueueAsync(Func<Task> task)
    {
        // CompareExchange lets only one of several concurrent first enqueues start the worker.
        if (Interlocked.CompareExchange(ref _isRunning, 1, 0) == 0)
        {
            Start();
        }

        // The channel is unbounded, so the write completes without waiting for the item to run.
        await _channel.Writer.WriteAsync(task, default);
    }

    private void Start()
    {

        // Log
        _logger.InfoAsync("WorkerChannel running").ConfigureAwait(false);

        // Worker
        _workerTask = Task.Run(async () =>
        {

            while (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    var work = await _channel.Reader.ReadAsync(_cancellationTokenSource.Token);
                    await work();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation while waiting for the next item ends the loop instead of being
                    // logged as an error.
                    break;
                }
                catch (Exception exception)
                {
                    await _logger.ErrorAsync(exception);
                }
            }

            Interlocked.Exchange(ref _isRunning, 0);
            await _logger.InfoAsync("WorkerChannel canceled").ConfigureAwait(false);

        });

    }

    ~WorkerChannel()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        // Only an explicit Dispose while the worker is running cancels it. The finalizer path and
        // repeat calls return early, because the exchange has already reset the flag.
        if (!disposing || Interlocked.CompareExchange(ref _isRunning, 0, 1) != 1)
        {
            return;
        }

        _cancellationTokenSource.Cancel();
    }

}
