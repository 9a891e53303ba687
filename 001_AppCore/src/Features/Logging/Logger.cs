/*
 * Turns log calls from one named source into LoggerEvent records and writes them through the
 * shared LoggerService, whose AccessAsync hands each call an accessor. Debug, info and warn events
 * are named source.eventName, while errors carry the bare source name. After the write, warnings
 * and errors also go to TrackWithRelatedEvents with the analytics provider. Create turns any event
 * data into string properties and stamps each event with the time and package version.
 */
using App.Core.Features.Logging.Extensions;
using App.Core.Features.Logging.Interfaces;
using App.Core.Features.Logging.Services;
using App.Core.Utilities.Versioning.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace App.Core.Features.Logging;

public sealed class Logger
{
    private readonly IAnalyticsProvider _analyticsProvider;

    private readonly LoggerService _loggerService;

    private readonly String _source;

    private readonly IVersionProvider _versionProvider;

    public Logger(
        IAnalyticsProvider analyticsProvider,
        LoggerService loggerService,
        IVersionProvider versionProvider,
        String source)
    {
        _analyticsProvider = analyticsProvider;
        _loggerService = loggerService;
        _source = source;
        _versionProvider = versionProvider;
    }

    public async Task DebugAsync(String eventName, Object? eventData = null)
    {
        await _loggerService.AccessAsync(async accessor =>
        {
            LoggerEvent @event =
                Create($"{_source}.{eventName}", "debug", eventData);

            await accessor.WriteAsync(@event)
                .ConfigureAwait(false);
        })
        .ConfigureAwait(false);
    }

    public async Task ErrorAsync(Exception exception)
    {
        // exception.ToString() holds the type, message and stack trace, so a pattern can match an
        // error code followed by a Firebase stack frame; matching exceptions are dropped before
        // any write or tracking.
        if (IsSuppressible(exception.ToString()))
        {
            return;
        }

        await _loggerService.AccessAsync(async accessor =>
        {
            LoggerEvent @event =
                Create(_source, "error", new { exception });

            await accessor.WriteAsync(@event)
                .ConfigureAwait(false);

            // Runs only after the write has completed, inside the same accessor callback.
            await accessor.TrackWithRelatedEvents(_analyticsProvider, @event)
                .ConfigureAwait(false);
        })
        .ConfigureAwait(false);
    }

    /// <summary>
    /// Logs the message as an error, as if an exception carried it.
    /// </summary>
    public async Task ErrorAsync(String message)
    {
        // The wrapped exception is never thrown, so it has no stack trace and its text is just the
        // type and message.
        await ErrorAsync(new Exception(message))
            .ConfigureAwait(false);
    }

    public async Task InfoAsync(String eventName, Object? eventData = null)
    {
        await _loggerService.AccessAsync(async accessor =>
        {
            LoggerEvent @event =
                Create($"{_source}.{eventName}", "info", eventData);

            await accessor.WriteAsync(@event)
                .ConfigureAwait(false);
        })
        .ConfigureAwait(false);
    }

    public async Task WarnAsync(String eventName, Exception exception)
    {
        await _loggerService.AccessAsync(async accessor =>
        {
            // The anonymous object gives Create one property, so Properties becomes {"exception":
            // exception.ToString()}.
            LoggerEvent @event =
                Create($"{_source}.{eventName}", "warn", new { exception });

            await accessor.WriteAsync(@event)
                .ConfigureAwait(false);

            await accessor.TrackWithRelatedEvents(_analyticsProvider, @event)
                .ConfigureAwait(false);
        })
        .ConfigureAwait(false);
    }

    private LoggerEvent Create(
        String fullName,
        String level,
        Object? eventData)
    {
        // Reads each public instance property of the data's runtime type and formats its value by
        // string interpolation, so null values become empty strings; new { Count = 3 } gives
        // {"Count": "3"}. Null data leaves this null, and an empty dictionary is used instead.
        var properties =
            eventData?.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .ToDictionary(info => info.Name,
                    info => $"{info.GetValue(eventData)}");

        // Timestamp is local time with its offset in round-trip "O" format, and Version is read
        // from the version provider for every event.
        return new LoggerEvent
        {
            FullName = fullName,
            Level = level,
            Properties = properties ??
                new Dictionary<String, String>(),
            Timestamp = DateTimeOffset.Now.ToString("O"),
            Version = _versionProvider.GetPackageVersion()
        };
    }

    /// <summary>
    /// Each pattern needs one code name, whitespace, then "at com.google.firebase", as when a stack
    /// frame follows the code in the exception text.
    /// </summary>
    private static Boolean IsSuppressible(String message)
    {
        // These exceptions are not uncommon and can be suppressed.
        return
            Regex.IsMatch(message, @"FIS_AUTH_ERROR\s+at\s+com\.google\.firebase") ||
            Regex.IsMatch(message, @"INTERNAL_SERVER_ERROR\s+at\s+com\.google\.firebase") ||
            Regex.IsMatch(message, @"MISSING_INSTANCEID_SERVICE\s+at\s+com\.google\.firebase") ||
            Regex.IsMatch(message, @"TOO_MANY_REGISTRATIONS\s+at\s+com\.google\.firebase") ||
            Regex.IsMatch(message, @"SERVICE_NOT_AVAILABLE\s+at\s+com\.google\.firebase");
    }
}
