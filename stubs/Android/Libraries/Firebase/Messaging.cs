// Stand-in: Firebase Cloud Messaging (Firebase.Messaging) as the app calls it: the registration token
// (made once per device storage and kept in StandIn.Device.DataDir, replaced by StandIn.Messaging.NewToken)
// and the push service base class, which the device starts with a message or a new token
// (StandIn.Messaging) and which hands them to OnMessageReceived / OnNewToken on a background thread.
using System.Buffers.Text;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;
using StandIn;

namespace Firebase.Messaging;

public sealed class FirebaseMessaging : Java.Lang.Object
{
    private const string TokenFile = "push-token";
    private static readonly object Lock = new();

    private FirebaseMessaging()
    {
    }

    public static FirebaseMessaging Instance { get; } = new();

    /// <summary>A task of the registration token (a Java string).</summary>
    public Android.Gms.Tasks.Task GetToken() => Android.Gms.Tasks.Tasks.ForResult(new Java.Lang.String(Token()));

    internal static string Token()
    {
        lock (Lock)
        {
            return Device.ReadLines(TokenFile).FirstOrDefault() ?? NewToken();
        }
    }

    internal static string NewToken()
    {
        lock (Lock)
        {
            var token = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(96));
            Device.WriteLines(TokenFile, [token]);
            return token;
        }
    }
}

public class FirebaseMessagingService : Service
{
    internal const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";
    internal const string NewTokenAction = "com.google.firebase.messaging.NEW_TOKEN";
    internal const string MessageExtra = "message";
    internal const string TokenExtra = "token";

    public override IBinder? OnBind(Intent? intent) => null;

    /// <summary>The message or token is handled off the UI thread; then the service stops.</summary>
    public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
    {
        Task.Run(() =>
        {
            try
            {
                if (intent?.Action == NewTokenAction)
                {
                    OnNewToken(intent.GetStringExtra(TokenExtra) ?? string.Empty);
                }
                else if (intent?.GetParcelableExtra(MessageExtra) is RemoteMessage message)
                {
                    OnMessageReceived(message);
                }
            }
            finally
            {
                StopSelf();
            }
        });
        return StartCommandResult.NotSticky;
    }

    public virtual void OnMessageReceived(RemoteMessage message)
    {
    }

    public virtual void OnNewToken(string token)
    {
    }
}

public sealed class RemoteMessage : Java.Lang.Object, IParcelable
{
    private readonly Notification? _notification;

    internal RemoteMessage(IDictionary<string, string> data, string? body)
    {
        Data = data;
        _notification = body is null ? null : new Notification(body);
    }

    public IDictionary<string, string> Data { get; }

    public Notification? GetNotification() => _notification;

    public sealed class Notification : Java.Lang.Object
    {
        internal Notification(string body)
        {
            Body = body;
        }

        public string? Body { get; }
    }
}
