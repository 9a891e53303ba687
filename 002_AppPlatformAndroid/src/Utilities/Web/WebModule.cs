/*
 * Registers the web view's navigation controller and script bridge as singletons, and decides
 * which link navigations leave the web view. Geo links and URLs that match the external-navigation
 * pattern go to other apps through a view intent; everything else loads inside the web view.
 */
using Autofac;
using Android.App;
using Android.Content;
using Android.Webkit;
using System.Text.RegularExpressions;
using App.Core.Features.Logging.Providers;
using App.Core.Utilities;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Extensions;
using App.Core.Utilities.Web;
using App.Platform.Android.Utilities.Web.Handlers;

namespace App.Platform.Android.Utilities.Web;

using Constants = App.Core.Utilities.Web.Constants;

internal sealed class WebModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<WebViewController>().AsSelf().SingleInstance();
        builder.RegisterType<WebViewMessageHandler>().AsSelf().SingleInstance();
    }
}

internal sealed class WebViewController : WebViewClient
{
    private readonly InstanceProvider _instanceProvider;
    private readonly Core.Features.Logging.Logger _logger;
    
    public WebViewController(InstanceProvider instanceProvider, LoggerProvider loggerProvider)
    {
        _instanceProvider = instanceProvider;
        _logger = loggerProvider.For("WebViewController");
    }

    /// <summary>
    /// Returning false lets the web view load the URL itself; true means the URL was handled here,
    /// even when opening it failed and was only logged.
    /// </summary>
    public override bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request) => Native.TryInvoke(() =>
    {
        string url = request?.Url?.ToString() ?? "";
        try
        {
            Match geoMatch = Constants.GeoUriRegex().Match(url);
            if (!geoMatch.Success && !Constants.ExternalNavigationRegex().IsMatch(url))
            {
                return false;
            }

            try
            {
                Intent intent = new(Intent.ActionView, request!.Url);
                _instanceProvider.Get<Activity>()?.StartActivity(intent);
            }
            catch (ActivityNotFoundException) when (geoMatch.Success)
            {
                string latitude = geoMatch.Groups["lat"].Value;
                string longitude = geoMatch.Groups["lng"].Value;
                string mapsUrl = $"https://maps.google.com/?q={latitude},{longitude}";
                Intent mapsIntent = new(Intent.ActionView, global::Android.Net.Uri.Parse(mapsUrl));
                _instanceProvider.Get<Activity>()?.StartActivity(mapsIntent);
            }
        }
        catch (ActivityNotFoundException)
        {
            // Reached when no app opens a non-geo link or the maps fallback; the URL is logged at
            // info level.
            _logger.InfoAsync("ActivityNotFound", url).NoTracking();
        }
        catch (Exception exception)
        {
            _logger.ErrorAsync(exception).NoTracking();
        }

        return true;
    });
}
