// Stand-in: the device's push side for the console (not an Android API). A push message or a new
// registration token reaches the app's push service, the service with an [IntentFilter] on
// com.google.firebase.MESSAGING_EVENT, started (created and OnCreate'd when not running) as Android starts it.
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Firebase.Messaging;

namespace StandIn;

public static class Messaging
{
    /// <summary>A push message: <c>{"data":{...}}</c> and/or <c>{"notification":{"body":"..."}}</c>.</summary>
    public static void Push(string json)
    {
        var root = JsonNode.Parse(json) ?? throw new ArgumentException("A push message is a JSON object", nameof(json));
        var data = root["data"]?.AsObject().ToDictionary(
            pair => pair.Key,
            pair => pair.Value is JsonValue value && value.TryGetValue(out string? text) ? text : pair.Value?.ToJsonString() ?? string.Empty)
            ?? [];
        var body = root["notification"]?["body"]?.GetValue<string>();
        Start(FirebaseMessagingService.MessagingEvent, intent => intent.PutExtra(FirebaseMessagingService.MessageExtra, new RemoteMessage(data, body)));
    }

    /// <summary>Makes and keeps a new registration token and hands it to the push service; returns it.</summary>
    public static string NewToken()
    {
        var token = FirebaseMessaging.NewToken();
        Start(FirebaseMessagingService.NewTokenAction, intent => intent.PutExtra(FirebaseMessagingService.TokenExtra, token));
        return token;
    }

    private static void Start(string action, Func<Intent, Intent> extras)
    {
        foreach (var service in Os.FindComponents<Service>(FirebaseMessagingService.MessagingEvent).Take(1))
        {
            Os.Application.StartService(extras(new Intent(Os.Application, service).SetAction(action)));
        }
    }
}
