// Stand-in: what the phone's user, its system and its radio do to the app (not an Android API).
// stubs/Device's console calls these; each returns once the device has handled it on the UI thread.
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;

namespace StandIn;

public static class Phone
{
    /// <summary>Installs the app (its manifest beside the assembly), makes it the entry assembly and
    /// starts its launcher activity (OnCreate, OnResume).</summary>
    public static void Launch(Assembly assembly)
    {
        Device.Install(assembly);
        Assembly.SetEntryAssembly(assembly);
        var launcher = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                       ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)]");
        Os.StartActivity(new Intent(Os.Application, launcher).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
        Device.Ui.Drain();
    }

    /// <summary>The page posts a message: window.messageHandler.postMessage(json), called on the JavaBridge
    /// thread after the messages posted before it; the task ends when the call returns.</summary>
    public static Task PostMessage(string json) => Device.Ui.Invoke(FindWebView).CallInterfaceAsync("messageHandler", "postMessage", json);

    /// <summary>The back key.</summary>
    public static void Back() => Device.Ui.Invoke(() => Running().PerformKeyDown(Keycode.Back));

    public static void Pause() => Device.Ui.Invoke(() => Running().PerformPause());

    public static void Resume() => Device.Ui.Invoke(() => Running().PerformResume());

    /// <summary>The soft keyboard shows with this height in pixels (0: hidden); the window lays out again.</summary>
    public static void Keyboard(int px)
    {
        Device.Ui.Invoke(() =>
        {
            InputMethodManager.KeyboardHeight = px;
            Running().Window?.RequestLayout();
        });
        Device.Ui.Drain();
    }

    /// <summary>Another app opens a deep link: a VIEW intent with that data.</summary>
    public static void OpenUri(string uri)
    {
        Os.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).AddCategory(Intent.CategoryBrowsable));
        Device.Ui.Drain();
    }

    /// <summary>The page navigates: the web view's client decides, else the page loads the address.</summary>
    public static void Link(string url)
    {
        Device.Ui.Invoke(() =>
        {
            var webView = FindWebView();
            if (webView.Client?.ShouldOverrideUrlLoading(webView, new WebResourceRequest(Android.Net.Uri.Parse(url))) != true)
            {
                webView.LoadUrl(url);
            }
        });
        Device.Ui.Drain();
    }

    /// <summary>The user taps notification ID; false when no such notification is shown.</summary>
    public static bool Tap(int id)
    {
        var tapped = NotificationManager.Instance.Tap(id);
        Device.Ui.Drain();
        return tapped;
    }

    /// <summary>A system broadcast (e.g. android.intent.action.BOOT_COMPLETED) to the app's receivers that take it.</summary>
    public static void Broadcast(string action)
    {
        Os.SendBroadcast(new Intent(action));
        Device.Ui.Drain();
    }

    /// <summary>An SMS arrives; the SMS Retriever, when listening, hands it to the app. False when none listens.</summary>
    public static bool Sms(string text)
    {
        var delivered = PlayServices.DeliverSms(text);
        Device.Ui.Drain();
        return delivered;
    }

    private static Activity Running() => Os.Activity is { State: not ActivityState.Destroyed } activity
        ? activity
        : throw new InvalidOperationException("The app's activity is not running");

    private static WebView FindWebView() => Find<WebView>(Running().Window?.ContentView)
                                            ?? throw new InvalidOperationException("The activity shows no web view");

    private static T? Find<T>(View? view) where T : View => view switch
    {
        T found => found,
        ViewGroup group => group.Children.Select(Find<T>).FirstOrDefault(v => v is not null),
        _ => null,
    };
}
