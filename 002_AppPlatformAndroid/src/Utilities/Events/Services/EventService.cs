/*
 * Pushes native events into the page by evaluating a dispatch script in the registered web view.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using App.Core.Utilities;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;

namespace App.Platform.Android.Utilities.Events.Services;

internal sealed class EventService : IEventService
{
    private readonly InstanceProvider _instanceProvider;

    public EventService(InstanceProvider instanceProvider)
    {
        _instanceProvider = instanceProvider;
    }
    
    public void Send(WebViewEvent @event)
    {
        WebView? webView = _instanceProvider.Get<WebView>();
        // The typeof guard makes the script a no-op until the page defines oni.
        string script = $"(typeof oni !== 'undefined' && oni.dispatchEvent('{@event.Name}', {@event.Value.ToJson()}))";
        // Post runs the script on the web view's UI thread; with no web view registered, nothing
        // happens.
        webView?.Post(() => webView.EvaluateJavascript(script, null));
    }
}
