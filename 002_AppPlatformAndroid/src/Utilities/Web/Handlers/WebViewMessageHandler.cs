/*
 * Receives JSON messages posted by page script, dispatches them to the registered event handlers,
 * and answers each one by calling oni.dispatchResponse with the message's Id.
 */
using Android.Runtime;
using Android.Webkit;
using App.Core.Utilities;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;
using Java.Interop;
using Object = Java.Lang.Object;

namespace App.Platform.Android.Utilities.Web.Handlers;

internal sealed class WebViewMessageHandler : Object
{
    private readonly WebViewEventDispatcher _dispatcher;
    private readonly InstanceProvider _instanceProvider;

    public WebViewMessageHandler(IEnumerable<IEventHandler> eventHandlers, InstanceProvider instanceProvider)
    {
        _dispatcher = new(eventHandlers);
        _instanceProvider = instanceProvider;
    }

    [Export("postMessage")]
    [JavascriptInterface]
    public void DidReceiveScriptMessage(string? eventMessage)
    {
        WebViewEvent @event = eventMessage.FromJson<WebViewEvent>()!;
        WebView? webView = _instanceProvider.Get<WebView>();

        Native.TryInvokeAsync(async () =>
        {
            try
            {
                object? response = await _dispatcher.DispatchAsync(@event).ConfigureAwait(false);
                // For example, a result of "en" for Id 7 becomes oni.dispatchResponse(7, "en").
                string invoke = $"oni.dispatchResponse({@event.Id}, {response.ToJson()})";
                webView?.Post(() => webView.EvaluateJavascript(invoke, null));
            }
            catch
            {
                // On failure the page still gets an Error response for the Id, so its pending call
                // settles; the exception is then rethrown to TryInvokeAsync.
                string invoke = $"oni.dispatchResponse({@event.Id}, new Error())";
                webView?.Post(() => webView.EvaluateJavascript(invoke, null));
                throw;
            }
        }).NoTracking();
    }
}
