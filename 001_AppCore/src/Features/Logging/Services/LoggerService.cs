/*
 * Serializes every read and write of one newline-delimited JSON event log behind a single
 * semaphore, and keeps the file size bounded. Callers pass a delegate to AccessAsync, which waits
 * for the semaphore, hands the delegate the shared accessor and releases the semaphore afterwards.
 * The accessor has no lock of its own, so its use is serialized only when it is reached through
 * AccessAsync.
 */
using App.Core.Features.Logging.Interfaces;
using App.Core.Utilities.Extensions;

namespace App.Core.Features.Logging.Services;

public sealed class LoggerService
{
    private readonly LoggerServiceAccessor _accessor;
    /// <summary>
    /// Its count of one means at most one delegate holds the accessor at a time.
    /// </summary>
    private readonly SemaphoreSlim _semaphore;

    public LoggerService(IFileSystemProvider fileSystemProvider)
    {
        _accessor   = new LoggerServiceAccessor(fileSystemProvider);
        _semaphore = new SemaphoreSlim(1, 1);
    }

    public async Task AccessAsync(Func<LoggerServiceAccessor, Task> handlerAsync)
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            await handlerAsync(_accessor).ConfigureAwait(false);
        }
        finally
        {
            // The release is in finally so that a throwing delegate still frees the semaphore;
            // otherwise every later caller would wait forever.
            _semaphore.Release();
        }
    }

    public async Task<T> AccessAsync<T>(Func<LoggerServiceAccessor, Task<T>> handlerAsync)
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            return await handlerAsync(_accessor).ConfigureAwait(false);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public sealed class LoggerServiceAccessor
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly int _threshold;

        /// <summary>
        /// The path is resolved once. A null folder is not stored, so a later call asks the
        /// provider again.
        /// </summary>
        private string? _absolutePath;

        public LoggerServiceAccessor(IFileSystemProvider fileSystemProvider)
        {
            _fileSystemProvider = fileSystemProvider;
            _threshold      = 5 * 1024 * 1024; // 5MB
        }

        /// <summary>
        /// Yields events oldest first, one JSON object per line. Yields nothing when the provider
        /// has no folder or no event has been written yet.
        /// </summary>
        public async IAsyncEnumerable<LoggerEvent> ReadAsync()
        {
            var filePath = GetFilePath();
            if (filePath == null || !File.Exists(filePath))
            {
                yield break;
            }

            await foreach (var line in Utilities.File.ReadLinesAsync(filePath).ConfigureAwait(false))
            {
                yield return line.FromJson<LoggerEvent>();
            }
        }

        public async Task WriteAsync(LoggerEvent @event)
        {
            var filePath = GetFilePath();
            if (filePath == null)
            {
                return;
            }

            await Utilities.File.AppendLinesAsync(filePath, new[] { @event.ToJson() }).ConfigureAwait(false);
            await TryRotateAsync(filePath).ConfigureAwait(false);
        }

        private string? GetFilePath()
        {
            if (_absolutePath != null)
            {
                return _absolutePath;
            }

            var folderPath = _fileSystemProvider.GetFilePath();
            if (folderPath == null)
            {
                return null;
            }

            return _absolutePath = Path.Combine(folderPath, "moonshine.log");
        }

        private async Task TryRotateAsync(string filePath)
        {
            // The size is checked after each append, so the file can pass the 5,242,880-byte
            // threshold by the last appended line before it is trimmed.
            var length = new FileInfo(filePath).Length;
            if (length < _threshold)
            {
                return;
            }

            var lines = await Utilities.File
                .ReadLinesAsync(filePath)
                .ToListAsync()
                .ConfigureAwait(false);

            // Drops the oldest quarter of lines by integer division. For example, 1,000 lines
            // keeps the newest 750, and with fewer than 4 lines nothing is dropped.
            var trimmed = lines.Skip(lines.Count / 4);

            await Utilities.File.WriteLinesAsync(filePath, trimmed).ConfigureAwait(false);
        }
    }
}
