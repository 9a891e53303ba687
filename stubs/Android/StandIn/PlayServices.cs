// Stand-in: the device's Play services (not an Android API): the Java side that 003's generated SMS
// Retriever binding calls through JNI. GetClient gives a client; StartSmsRetriever gives a task that
// completes and listens for 5 minutes; an SMS that arrives then is broadcast to the app as
// SMS_RETRIEVED with the message extra.
using Android.Content;
using Tasks = Android.Gms.Tasks.Tasks;

namespace StandIn;

internal static class PlayServices
{
    private const string SmsRetrieverClass = "com/google/android/gms/auth/api/phone/SmsRetriever";
    private const string SmsRetrieverClientClass = "com/google/android/gms/auth/api/phone/SmsRetrieverClient";
    private const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";
    private const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";
    private static readonly TimeSpan ListenTime = TimeSpan.FromMinutes(5);
    private static DateTime? _listenUntil;

    /// <summary>Registers the Java methods that the binding calls.</summary>
    public static void Register()
    {
        JavaVm.Register(SmsRetrieverClass, "getClient.(Landroid/app/Activity;)Lcom/google/android/gms/auth/api/phone/SmsRetrieverClient;",
            (_, _) => new RetrieverClient());
        JavaVm.Register(SmsRetrieverClass, "getClient.(Landroid/content/Context;)Lcom/google/android/gms/auth/api/phone/SmsRetrieverClient;",
            (_, _) => new RetrieverClient());
        JavaVm.Register(SmsRetrieverClientClass, "startSmsRetriever.()Lcom/google/android/gms/tasks/Task;",
            (client, _) => ((RetrieverClient)client!).StartSmsRetriever());
    }

    /// <summary>Hands the SMS to the app when the retriever listens; one SMS ends the listening.</summary>
    public static bool DeliverSms(string text)
    {
        lock (SmsRetrievedAction)
        {
            if (_listenUntil is null || _listenUntil < DateTime.UtcNow)
            {
                return false;
            }
            _listenUntil = null;
        }
        Os.SendBroadcast(new Intent(SmsRetrievedAction).PutExtra(ExtraSmsMessage, text));
        return true;
    }

    private sealed class RetrieverClient
    {
        public Android.Gms.Tasks.Task StartSmsRetriever()
        {
            lock (SmsRetrievedAction)
            {
                _listenUntil = DateTime.UtcNow + ListenTime;
            }
            return Tasks.ForResult(null);
        }
    }
}
