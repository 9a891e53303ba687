/*
 * Reports the on-screen keyboard height to the page as a keyboard event; MainActivity calls it on
 * every layout pass.
 */
using Android.App;
using Android.Views;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Events;
using App.Platform.Android.Utilities.Events.Services;

namespace App.Platform.Android.Utilities.Shell.Services;

internal sealed class FocusService
{
    private readonly EventService _eventService;
    private readonly InstanceProvider _instanceProvider;

    public FocusService(EventService eventService, InstanceProvider instanceProvider)
    {
        _eventService = eventService;
        _instanceProvider = instanceProvider;
    }
    
    public void OnChangeKeyboard(int screenHeight)
    {
        Activity? activity = _instanceProvider.Get<Activity>();
        View? content = activity?.FindViewById(Resource.Id.content);
        float? density = activity?.Resources?.DisplayMetrics?.Density;
        // Returns silently when no activity, content view or density is available.
        if (content is null || density is null)
        {
            return;
        }

        // The gap between screen height and content height in pixels is converted to
        // density-independent units and truncated: 2272 - 1672 = 600 px at density 2.75 gives 218.
        int keyboardHeight = (int)((screenHeight - content.Height) / density);
        WebViewEvent @event = new() { Name = "keyboard", Value = keyboardHeight };
        _eventService.Send(@event);
    }
}
