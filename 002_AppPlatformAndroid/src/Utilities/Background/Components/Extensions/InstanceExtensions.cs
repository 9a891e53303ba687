/*
 * Null-tolerant helpers that store or remove an activity, the application context or a WebView in
 * the shared InstanceProvider; a null argument does nothing.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using App.Core.Utilities.Dependencies;
using App.Core.Utilities.Dependencies.Providers;

namespace App.Platform.Android.Utilities.Background.Components.Extensions;

internal static class InstanceExtensions
{

    public static void DeregisterInstance(this Activity? activity)
    {
        if (activity == null)
        {
            return;
        }

        Dependency.Resolve<InstanceProvider>().Remove(activity);
    }

    public static void RegisterInstance(this Activity? activity)
    {
        var context = activity?.ApplicationContext;
        if (context == null || activity == null)
        {
            return;
        }

        // Set returns the provider, so the activity and its application context are stored in one
        // chain.
        Dependency.Resolve<InstanceProvider>().Set(activity).Set(context);
    }
    
    public static void RegisterInstance(this Context? context)
    {
        // Stores only the application context, never the context passed in, so a short-lived
        // receiver or service context is not kept.
        var applicationContext = context?.ApplicationContext;
        if (applicationContext == null)
        {
            return;
        }

        Dependency.Resolve<InstanceProvider>().Set(applicationContext);
    }

    public static void RegisterInstance(this WebView? webView)
    {
        if (webView == null)
        {
            return;
        }

        Dependency.Resolve<InstanceProvider>().Set(webView);
    }

}
