// Stand-in: Android.Webkit. The device has no browser engine: a WebView keeps its JavaScript
// interfaces (called by their [Export] name, in order, on the one JavaBridge thread, when the page posts a message),
// loads file:///android_asset/... from the app's Assets/ (prints `page: loaded URL`), and prints each
// script it is asked to run (`js: SCRIPT`). Its client decides on links (StandIn.Phone.Link).
using System.Collections.Concurrent;
using System.Reflection;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Webkit;

public class WebView : ViewGroup
{
    private static readonly BlockingCollection<Action> BridgeCalls = new();
    private static readonly Thread Bridge = StartBridge();
    private readonly Dictionary<string, Java.Lang.Object> _interfaces = new(StringComparer.Ordinal);

    public WebView(Context? context) : base(context)
    {
    }

    public WebSettings Settings { get; } = new();

    internal WebViewClient? Client { get; private set; }

    internal string? Url { get; private set; }

    public static void SetWebContentsDebuggingEnabled(bool enabled)
    {
    }

    public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
    {
        lock (_interfaces)
        {
            _interfaces[interfaceName] = obj;
        }
    }

    public void SetWebViewClient(WebViewClient client) => Client = client;

    /// <summary>Loads a page: an app asset, or any other address as is.</summary>
    public void LoadUrl(string url)
    {
        const string assets = "file:///android_asset/";
        if (url.StartsWith(assets, StringComparison.Ordinal) && Os.Application.Assets?.Find(url[assets.Length..]) is null)
        {
            Device.Print("page", $"not found {url}");
            return;
        }
        Url = url;
        Device.Print("page", $"loaded {url}");
    }

    public void EvaluateJavascript(string script, IValueCallback? resultCallback) => Device.Print("js", script);

    /// <summary>A call from the page, queued to the JavaBridge thread; the task ends when the method returns.</summary>
    internal Task CallInterfaceAsync(string interfaceName, string method, params object?[] args)
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        BridgeCalls.Add(() =>
        {
            try
            {
                CallInterface(interfaceName, method, args);
                done.SetResult();
            }
            catch (Exception exception)
            {
                done.SetException(exception);
            }
        });
        return done.Task;
    }

    /// <summary>The page's calls into the app run one after another on this thread, as on Android.</summary>
    private static Thread StartBridge()
    {
        var thread = new Thread(() =>
        {
            foreach (var call in BridgeCalls.GetConsumingEnumerable())
            {
                call();
            }
        }) { IsBackground = true, Name = "JavaBridge" };
        thread.Start();
        return thread;
    }

    /// <summary>interface.method(args) by the method's [Export] name (only [JavascriptInterface] methods).</summary>
    private void CallInterface(string interfaceName, string method, object?[] args)
    {
        Java.Lang.Object target;
        lock (_interfaces)
        {
            if (!_interfaces.TryGetValue(interfaceName, out target!))
            {
                throw new InvalidOperationException($"window.{interfaceName} is undefined");
            }
        }
        var member = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() is not null
                                 && (m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name ?? m.Name) == method)
            ?? throw new InvalidOperationException($"window.{interfaceName}.{method} is not a function");
        member.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
    }
}

public sealed class WebSettings : Java.Lang.Object
{
    public bool JavaScriptEnabled { get; set; }

    public bool AllowFileAccessFromFileURLs { get; set; }
}

public class WebViewClient : Java.Lang.Object
{
    /// <summary>False: the web view loads the address itself.</summary>
    public virtual bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request) => false;
}

public interface IWebResourceRequest : Runtime.IJavaObject
{
    Net.Uri? Url { get; }
}

internal sealed class WebResourceRequest(Net.Uri url) : Java.Lang.Object, IWebResourceRequest
{
    public Net.Uri? Url { get; } = url;
}

public interface IValueCallback : Runtime.IJavaObject
{
    void OnReceiveValue(Java.Lang.Object? value);
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class JavascriptInterfaceAttribute : Attribute
{
}
