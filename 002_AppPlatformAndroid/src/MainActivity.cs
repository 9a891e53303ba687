/*
 * Hosts the app's single web view screen. On creation it installs the splash screen, registers
 * itself and the web view for lookup by services, and queues the launch intent. It then wires the
 * web view to the script bridge and the navigation controller and loads the bundled index.html.
 * Lifecycle callbacks and the back key become page events (blur, focus, backbutton) sent through
 * EventService. A global layout listener pins the web view to the screen size and reports keyboard
 * height through FocusService. Deep links and intent extras both flow through OnNewIntent into
 * IntentService.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.SplashScreen;
using App.Core.Features.Devices.Services;
using App.Core.Features.Intents.Services;
using App.Core.Features.Logging.Providers;
using App.Core.Utilities.Dependencies;
using App.Core.Utilities.Events;
using App.Core.Utilities.Extensions;
using App.Core.Utilities.Web;
using App.Platform.Android.Features.Notifications.Components;
using App.Platform.Android.Features.Notifications.Services;
using App.Platform.Android.Features.PushToTalk;
using App.Platform.Android.Utilities.Background.Components;
using App.Platform.Android.Utilities.Background.Components.Extensions;
using App.Platform.Android.Utilities.Events.Services;
using App.Platform.Android.Utilities.Shell.Services;
using App.Platform.Android.Utilities.Web;
using App.Platform.Android.Utilities.Web.Handlers;
using App.Platform.Android.Utilities.Versioning.Providers;
using Microsoft.Identity.Client;
using System.Globalization;
using System.Text;
using App.Core.Utilities;
using Java.Util;
using Microsoft.Maui.ApplicationModel;

namespace App.Platform.Android;

[Activity(Label = "@string/app_name", MainLauncher = true, ResizeableActivity = false, LaunchMode = LaunchMode.SingleTask, Theme = "@style/Theme.App.Starting", ScreenOrientation = ScreenOrientation.Portrait)]
[IntentFilter([Intent.ActionView], Categories = [Intent.CategoryDefault, Intent.CategoryBrowsable], DataScheme = "evrilin", DataHost = "app")]
internal sealed class MainActivity : AppCompatActivity, ViewTreeObserver.IOnGlobalLayoutListener
{
    /// <summary>
    /// Registered on the content view in OnCreate, so it runs after each of that view's layout
    /// passes.
    /// </summary>
    public void OnGlobalLayout()
    {
        Native.TryInvoke(() =>
        {
            WebView? webView = FindViewById<WebView>(Resource.Id.webView);
            (int screenWidth, int screenHeight) = GetScreenDimensions();
            if (webView is not null && webView.LayoutParameters is not null)
            {
                // Resizing only on a difference matters: RequestLayout causes another layout pass,
                // so an unconditional request would repeat without end.
                if (webView.LayoutParameters.Width != screenWidth || webView.LayoutParameters.Height != screenHeight)
                {
                    webView.LayoutParameters.Width = screenWidth;
                    webView.LayoutParameters.Height = screenHeight;
                    webView.RequestLayout();
                }
            }

            Dependency.Resolve<FocusService>().OnChangeKeyboard(screenHeight);
        });
    }
    
    public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
    {
        return Native.TryInvoke(() =>
        {
            switch (keyCode)
            {
                // Returning true consumes the key, so the system does not finish the activity; the
                // page handles back through the backbutton event.
                case Keycode.Back:
                    WebViewEvent @event = new() { Name = "backbutton" };
                    Dependency.Resolve<EventService>().Send(@event);
                    return true;
                default:
                    return base.OnKeyDown(keyCode, e);
            }
        });
    }
    
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        // Required for Microsoft Entra Id authentication
        AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
    }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        Native.TryInvoke(() =>
        {
            // Must precede base.OnCreate; the splash then stays until the content view first
            // draws, which SplashService holds back.
            AndroidX.Core.SplashScreen.SplashScreen.InstallSplashScreen(this);
            // The activity registration below must come before anything that looks the activity up
            // through InstanceProvider.
            base.OnCreate(savedInstanceState);

            // Register the activity instance
            this.RegisterInstance();

            // Set the UI culture
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(Locale.Default.Language);

            // Configure Firebase
            FirebaseComponent.Configure(this);

            // Configure platform services
            Microsoft.Maui.ApplicationModel.Platform.Init(this, savedInstanceState);

            // Allow Web Debug in debuggable builds
            WebView.SetWebContentsDebuggingEnabled(ApplicationInfo?.Flags.HasFlag(ApplicationInfoFlags.Debuggable) == true);

            // The layout must provide content and webView ids; if either is missing, this throws
            // and aborts setup.
            SetContentView(Resource.Layout.activity_main);
            View content = FindViewById(Resource.Id.content) ?? throw new();
            WebView? webView = FindViewById<WebView>(Resource.Id.webView);
            
            if (webView is null)
            {
                throw new();
            }

            // Register the web view
            webView.RegisterInstance();

            // Configure the splash screen service
            Dependency.Resolve<SplashService>().Configure(content);

            // Handle activation intents
            OnNewIntent(Intent);

            // Configure the web view
            webView.OverScrollMode = OverScrollMode.Never;
            webView.HorizontalScrollBarEnabled = false;
            webView.Settings.AllowFileAccessFromFileURLs = true;
            webView.Settings.JavaScriptEnabled = true;
            webView.VerticalScrollBarEnabled = false;
            // Page script reaches WebViewMessageHandler as messageHandler.postMessage(json).
            webView.AddJavascriptInterface(Dependency.Resolve<WebViewMessageHandler>(), "messageHandler");
            webView.SetWebViewClient(Dependency.Resolve<WebViewController>());
            // Loaded after the bridge and client are attached, so the page's scripts can use them
            // from the start.
            webView.LoadUrl("file:///android_asset/index.html");

            // Configure the global layout listener
            ViewTreeObserver? observer = content.ViewTreeObserver;
            observer?.AddOnGlobalLayoutListener(this);
            
            // Log the startup
            Core.Features.Logging.Logger logger = Dependency.Resolve<LoggerProvider>().For("App");
            VersionProvider versionProvider = Dependency.Resolve<VersionProvider>(); 
            // Logs the OS version, e.g. Android 14, without awaiting the write.
            logger.InfoAsync("Android", new { Version = versionProvider.GetOsVersion() }).Track();
        });
    }

    protected override void OnDestroy()
    {
        Native.TryInvoke(() =>
        {
            // Deregistering stops services from reaching a destroyed activity through
            // InstanceProvider.
            base.OnDestroy();
            this.DeregisterInstance();
            Dependency.Resolve<PushToTalkFeature>().Disconnect();
        });
    }

    protected override void OnNewIntent(Intent? intent)
    {
        Native.TryInvoke(() =>
        {
            // A link path such as /<payload> loses its slash, is Base64-decoded to UTF-8 text and
            // is queued as the activate event; invalid Base64 throws before the extras below are
            // read.
            if (intent?.Data?.Path?.StartsWith('/') == true)
            {
                string path = intent.Data.Path;
                byte[] data = Convert.FromBase64String(path.Substring(1, path.Length - 1));
                string metadata = Encoding.UTF8.GetString(data);
                Dependency.Resolve<IntentService>().Add("activate", metadata);
            }

            // The extras event and metadata are queued as they are, null included; one intent can
            // queue both a link activation and an extras event.
            if (intent?.Extras is not null)
            {
                string? @event = intent.Extras.GetString("event");
                string? metadata = intent.Extras.GetString("metadata");

                Dependency.Resolve<IntentService>().Add(@event, metadata);
            }
        });
    }

    protected override void OnPause()
    {
        Native.TryInvoke(() =>
        {
            base.OnPause();
            WebViewEvent @event = new() { Name = "blur" };
            Dependency.Resolve<EventService>().Send(@event);
        });
    }

    protected override void OnResume()
    {
        Native.TryInvoke(() =>
        {
            base.OnResume();
            // Each resume repeats the background registration, calls AlarmService.Stop, sends
            // focus and starts an update check; the async calls are not awaited.
            this.RegisterBackgroundAsync(nameof(MainActivity), false).Track();
            Dependency.Resolve<AlarmService>().Stop();

            WebViewEvent @event = new() { Name = "focus" };
            Dependency.Resolve<EventService>().Send(@event);

            Dependency.Resolve<UpdateService>().RunAsync(UpdateType.Normal).Track();
        });
    }

    /// <summary>
    /// Usable screen size in pixels. On API 30 and later it is the window bounds minus system bar
    /// insets, which are counted even while the bars are hidden. For example, 1080x2400 bounds with
    /// 80 top and 48 bottom insets give 1080x2272. Returns (0, 0) when no window metrics are
    /// available. Older versions read the default display metrics.
    /// </summary>
    private (int screenWidth, int screenHeight) GetScreenDimensions()
    {
        if (OperatingSystem.IsAndroidVersionAtLeast(30))
        {
            WindowMetrics? metrics = WindowManager?.CurrentWindowMetrics;
            if (metrics is null)
            {
                return (0, 0);
            }

            global::Android.Graphics.Insets insets = metrics.WindowInsets.GetInsetsIgnoringVisibility(global::Android.Views.WindowInsets.Type.SystemBars());
            int screenWidth = metrics.Bounds.Width() - insets.Left - insets.Right;
            int screenHeight = metrics.Bounds.Height() - insets.Top - insets.Bottom;
            return (screenWidth, screenHeight);
        }
        else
        {
            DisplayMetrics metrics = new();
            WindowManager?.DefaultDisplay?.GetMetrics(metrics);
            return (metrics.WidthPixels, metrics.HeightPixels);
        }
    }
}
