// Stand-in: Android.App.Service. The device (StandIn.Os) creates a service by type once, calls
// OnCreate and OnStartCommand on the UI thread, and OnDestroy when it is stopped.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using StandIn;

namespace Android.App;

public abstract class Service : ContextWrapper
{
    public virtual void OnCreate()
    {
    }

    public virtual StartCommandResult OnStartCommand(Intent? intent, [GeneratedEnum] StartCommandFlags flags, int startId) =>
        StartCommandResult.Sticky;

    public virtual void OnDestroy()
    {
    }

    public abstract IBinder? OnBind(Intent? intent);

    /// <summary>Makes the service a foreground service: printed, and its notification shown.</summary>
    public void StartForeground(int id, Notification? notification)
    {
        Device.Print("service", $"{GetType().Name} foreground");
        if (notification is not null)
        {
            NotificationManager.Instance.Post(id, notification, foreground: GetType());
        }
    }

    public void StartForeground(int id, Notification notification, [GeneratedEnum] ForegroundService foregroundServiceType) =>
        StartForeground(id, notification);

    public void StopSelf() => Os.StopService(GetType(), this);
}

public enum StartCommandResult
{
    Sticky = 1,
    NotSticky = 2,
}

[Flags]
public enum StartCommandFlags
{
    Redelivery = 1,
}
