/*
 * Creates a Logger for a named source and passes it the shared analytics provider, logger service
 * and version provider, so every Logger gets the same instances.
 */
using App.Core.Features.Logging.Interfaces;
using App.Core.Features.Logging.Services;
using App.Core.Utilities.Versioning.Interfaces;

namespace App.Core.Features.Logging.Providers;

public sealed class LoggerProvider
{
    private readonly IAnalyticsProvider _analyticsProvider;
    private readonly LoggerService _loggerService;
    private readonly IVersionProvider _versionProvider;

    public LoggerProvider(IAnalyticsProvider analyticsProvider, LoggerService loggerService,
        IVersionProvider versionProvider)
    {
        _analyticsProvider = analyticsProvider;
        _loggerService    = loggerService;
        _versionProvider  = versionProvider;
    }

    /// <summary>
    /// Returns a new Logger on each call; nothing is cached per source.
    /// </summary>
    public Logger For(string source)
    {
        return new Logger(_analyticsProvider, _loggerService, _versionProvider, source);
    }
}
