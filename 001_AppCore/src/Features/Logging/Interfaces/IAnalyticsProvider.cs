/*
 * Platform sink that receives each logger event to track.
 */
namespace App.Core.Features.Logging.Interfaces;

public interface IAnalyticsProvider
{
    void TrackEvent(LoggerEvent @event);
}
