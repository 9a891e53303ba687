/*
 * Answers named logger events: it builds a plain-text diagnostic header, returns recent log
 * entries newest first, and appends entries to the log file. Reads and writes run inside
 * LoggerService.AccessAsync, so they never interleave. A write at any level other than debug or
 * info is also tracked by the analytics provider along with the info entries before it.
 */
using System.Text.Json.Nodes;
using App.Core.Features.Data.Interfaces;
using App.Core.Features.Logging.Extensions;
using App.Core.Features.Logging.Interfaces;
using App.Core.Features.Logging.Services;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;
using App.Core.Utilities.Versioning.Interfaces;

namespace App.Core.Features.Logging.Handlers;

internal sealed class LoggerEventHandler : IEventHandler
{
    private readonly IAnalyticsProvider _analyticsProvider;
    private readonly LoggerService _loggerService;
    private readonly IStorageProvider _storageProvider;
    private readonly TokenService _tokenService;
    private readonly IVersionProvider _versionProvider;

    public LoggerEventHandler(IAnalyticsProvider analyticsProvider, LoggerService loggerService,
        IStorageProvider storageProvider, TokenService tokenService, IVersionProvider versionProvider)
    {
        _analyticsProvider  = analyticsProvider;
        _loggerService     = loggerService;
        _storageProvider   = storageProvider;
        _tokenService      = tokenService;
        _versionProvider   = versionProvider;
    }

    public Task<object?> EventAsync(string name, JsonNode node)
    {
        // Unmatched names yield null instead of a task.
        return name switch
        {
            "logger.getHeadersAsync" => GetHeadersAsync().AsEvent(),
            "logger.readAsync" => ReadAsync(node.FromJson<LoggerReadRequest>()).AsEvent(),
            "logger.writeAsync" => WriteAsync(node.FromJson<LoggerEvent>()).AsEvent(),
            _ => null
        };
    }

    private async Task<string> GetHeadersAsync()
    {
        var osVersion   = _versionProvider.GetOsVersion();
        var productName = _versionProvider.GetProductName();
        var baseUrl     = _storageProvider.Get("baseUrl");
        var info        = await _tokenService.TokenInfoAsync();

        // Four lines: product name, OS version, the stored base URL as the environment, and the
        // user and member ids from the current token.
        return $"Product name: {productName}\n" +
               $"OS: {osVersion}\n" +
               $"Environment: {baseUrl}\n" +
               $"User / Member: {info.UserId} / {info.MemberId}";
    }

    private async Task<IEnumerable<LoggerEvent>> ReadAsync(LoggerReadRequest model)
    {
        // Max sizes the ring buffer in ReadReverseAsync, so it must be positive. For example, Max
        // 50 returns at most the 50 newest entries.
        return await _loggerService.AccessAsync(accessor => accessor.ReadReverseAsync(model.Max)).ConfigureAwait(false);
    }

    private async Task WriteAsync(LoggerEvent @event)
    {
        await _loggerService.AccessAsync(async accessor =>
        {
            await accessor.WriteAsync(@event).ConfigureAwait(false);

            // Debug and info entries are only stored; any other level is also tracked.
            if (@event.Level is "debug" or "info")
            {
                return;
            }

            // This runs inside the same lock right after the write, so the newest entry read back
            // is this event, which TrackWithRelatedEvents skips.
            await accessor.TrackWithRelatedEvents(_analyticsProvider, @event).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }
}
