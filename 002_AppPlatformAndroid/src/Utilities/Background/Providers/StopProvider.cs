/*
 * Turns an HTTP 401 from a Refit response into a single logout. It clears the stored token and
 * sends a "logout" WebView event. It then stops both background components and the geofence
 * feature, writes a log entry and shows a session-expired notification. Any status other than 401
 * is ignored.
 */
using Android.App;
using Android.Content;
using App.Core.Features.Logging.Providers;
using App.Core.Features.Tokens.Extensions;
using App.Core.Features.Tokens.Services;
using App.Core.Resources;
using App.Core.Utilities.Background.Interfaces;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Utilities.Background.Services;
using File = System.IO.File;

namespace App.Platform.Android.Utilities.Background.Providers;

internal sealed class StopProvider : IStopProvider
{

    private readonly IEventService _eventService;
    
    private readonly InstanceProvider _instanceProvider;

    private readonly Core.Features.Logging.Logger _logger;

    private readonly SemaphoreSlim _semaphore = new(1, 1);

    private readonly TokenService _tokenService;

    public StopProvider(IEventService eventService, InstanceProvider instanceProvider, LoggerProvider loggerProvider, TokenService tokenService)
    {
        _eventService = eventService;
        _instanceProvider = instanceProvider;
        _logger = loggerProvider.For(nameof(StopProvider));
        _tokenService = tokenService;
    }

    public async Task ValidateResponseAsync(Refit.IApiResponse response)
    {
        if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized)
        {
            return;
        }
        // The check and the logout hold one lock, so of several 401s at once the later ones find
        // membership already cleared and are skipped: one expired session logs out and notifies once.
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            // A user who is not a member has no session to end, so nothing is done.
            if (!await _tokenService.IsMemberAsync().ConfigureAwait(false))
            {
                return;
            }
            await BackgroundProcessesAsync().ConfigureAwait(false);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private async Task BackgroundProcessesAsync()
    {
        
        // Remove user
        _tokenService.Set(string.Empty);

        // Notify
        _eventService.Send(new WebViewEvent{ Name = "logout" });
        // StopOnceAsync throws if no Context is stored. The token is already cleared and the event
        // sent by then, but logging and the notification are skipped and the exception leaves
        // ValidateResponseAsync.
        await StopServicesAsync().ConfigureAwait(false);
        
        // Log
        await _logger.InfoAsync("BackgroundProcessesAsync").ConfigureAwait(false);
        ShowNotification();
        
    }

    private void ShowNotification()
    {
        
        // Context
        var context = _instanceProvider.Get<Context>() ?? throw new Exception("Context is null");

        // Notification
        var id = (int)(DateTimeOffset.Now.ToUnixTimeMilliseconds() % int.MaxValue);
        var intent = new Intent(context, typeof(MainActivity)).SetAction(Intent.ActionMain)
                                                              .SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop)
                                                              .PutExtra("event", "message");

        var notification = new global::Android.App.Notification.Builder(context, Constants.ChannelMessageId)
                          .SetAutoCancel(true)
                          .SetContentIntent(PendingIntent.GetActivity(context, id, intent, PendingIntentFlags.Immutable))
                          .SetContentText(Language.Get("SessionExpiredNotification"))
                          .SetSmallIcon(Resource.Drawable.ic_notification)
                          .Build();
        
        // Send
        global::Android.App.NotificationManager.FromContext(context)?.Notify(id, notification);

    }

    private async Task StopServicesAsync()
    {
        
        var backgroundService = Core.Utilities.Dependencies.Dependency.Resolve<BackgroundService>();
        // Stops both components and geofences but leaves IsEnabled unchanged. A later
        // RegisterBackgroundAsync for a member can therefore start them again.
        await backgroundService.StopOnceAsync().ConfigureAwait(false);

    }

}
