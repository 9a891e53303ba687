/*
 * Sends web view events, as BiometricsService does when the biometrics flag changes.
 */
namespace App.Core.Utilities.Events.Interfaces;

public interface IEventService
{
    void Send(WebViewEvent @event);
}
