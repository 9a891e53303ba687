/*
 * Handles page requests that act on the native shell: shell.hideSplashScreenAsync lets the splash
 * screen go, and shell.minimizeAppAsync sends the app to the background; other names yield null.
 */
using Android.App;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Events.Interfaces;
using App.Platform.Android.Utilities.Shell.Services;
using System.Text.Json.Nodes;
using App.Core.Utilities.Events.Extensions;

namespace App.Platform.Android.Utilities.Shell.Handlers;

internal sealed class ShellEventHandler : IEventHandler
{
    private readonly InstanceProvider _instanceProvider;
    private readonly SplashService _splashService;

    public ShellEventHandler(InstanceProvider instanceProvider, SplashService splashService)
    {
        _instanceProvider = instanceProvider;
        _splashService = splashService;
    }

    public Task<object?> EventAsync(string name, JsonNode? node) => name switch
    {
        "shell.hideSplashScreenAsync" => HideSplashScreenAsync().AsEvent(),
        "shell.minimizeAppAsync" => MinimizeAppAsync().AsEvent(),
        _ => null,
    };

    private Task HideSplashScreenAsync()
    {
        // Only sets a flag; the splash leaves on the next draw pass that SplashService checks.
        _splashService.HideSplashScreen();
        return Task.CompletedTask;
    }

    private Task MinimizeAppAsync()
    {
        // MoveTaskToBack(true) works wherever the activity sits in its task and leaves it running;
        // with no registered activity, nothing happens.
        _instanceProvider.Get<Activity>()?.MoveTaskToBack(true);
        return Task.CompletedTask;
    }
}
