// Stand-in: Play services' common API types (Android.Gms.Common.Apis): the client base, status codes
// and the exceptions that tasks fail with; a resolvable one starts its resolution (a Play services
// screen) for the user.
using Android.App;
using Android.Runtime;

namespace Android.Gms.Common.Apis;

public abstract class GoogleApi : Java.Lang.Object
{
    protected GoogleApi()
    {
    }

    protected GoogleApi(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }
}

public class CommonStatusCodes : Java.Lang.Object
{
    public const int ResolutionRequired = 6;
}

public sealed class Statuses : Java.Lang.Object
{
    public Statuses(int statusCode, string? statusMessage = null, PendingIntent? resolution = null)
    {
        StatusCode = statusCode;
        StatusMessage = statusMessage;
        Resolution = resolution;
    }

    public int StatusCode { get; }

    public string? StatusMessage { get; }

    public PendingIntent? Resolution { get; }
}

public class ApiException : Java.Lang.Exception
{
    public ApiException(Statuses status) : base($"{status.StatusCode}: {status.StatusMessage}")
    {
        Status = status;
    }

    public Statuses Status { get; }

    public int StatusCode => Status.StatusCode;
}

public class ResolvableApiException : ApiException
{
    public ResolvableApiException(Statuses status) : base(status)
    {
    }

    public PendingIntent? Resolution => Status.Resolution;

    /// <summary>Shows the resolution: its pending intent when it has one, else Play services' settings check screen.</summary>
    public void StartResolutionForResult(Activity activity, int requestCode)
    {
        if (Resolution is { } resolution)
        {
            resolution.Send(activity, requestCode, null);
        }
        else
        {
            activity.StartActivityForResult(new Content.Intent("com.google.android.gms.location.settings.CHECK_SETTINGS"), requestCode);
        }
    }
}
