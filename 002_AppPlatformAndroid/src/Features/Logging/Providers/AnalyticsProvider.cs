/*
 * Sends logger events to Sentry, except on emulators and unsupported devices, where both
 * initialisation and tracking are skipped. The SDK is initialised in the constructor, which runs
 * once because the provider is a singleton. Each tracked event becomes a Sentry event with a
 * hash-based fingerprint, a mapped level and its timestamp.
 */
using App.Core.Features.Logging;
using App.Core.Features.Logging.Extensions;
using App.Core.Features.Logging.Interfaces;
using App.Core.Utilities.Extensions;
using App.Platform.Android.Features.Devices;
using Sentry;

namespace App.Platform.Android.Features.Logging.Providers;

internal sealed class AnalyticsProvider : IAnalyticsProvider
{
    #region Constructors

    public AnalyticsProvider()
    {
        if (DeviceInfo.IsEmulator || DeviceInfo.IsUnsupported)
            return;

        SentrySdk.Init(options =>
        {
            options.AttachStacktrace = false;
            options.Dsn = "YOUR_SENTRY_DSN";
            options.Environment = DeviceInfo.IsDebug ? "debug" : "production";
        });
    }

    #endregion

    #region Methods

    public void TrackEvent(LoggerEvent? @event)
    {
        if (DeviceInfo.IsEmulator || DeviceInfo.IsUnsupported)
            return;

        // Events with the same derived hash are grouped into one Sentry issue. Levels other than
        // error, info and warn, including null, map to Debug, and DateTimeOffset.Parse throws on a
        // timestamp it cannot read.
        var sentryEvent = new SentryEvent
        {
            Fingerprint = [@event.DeriveUniqueHash()],
            Message = @event!.ToString(),
            Level = @event?.Level switch
            {
                "error" => SentryLevel.Error,
                "info" => SentryLevel.Info,
                "warn" => SentryLevel.Warning,
                _ => SentryLevel.Debug
            }
        }.WithAutoProperty(nameof(@event.Timestamp), DateTimeOffset.Parse(@event!.Timestamp));

        SentrySdk.CaptureEvent(sentryEvent);
    }

    #endregion
}
