// Stand-in of the app's backend API: the routes of the app's Refit interfaces, the bearer check and the
// audio relay, on the address given with --urls, from data.json or the file given with --data.
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace Server;

public static class ServerApp
{
    /// <summary>
    /// Builds the server from its command line (--urls ADDRESS, --data FILE); tests start it in-process
    /// with "--urls http://127.0.0.1:0" and read the bound address from <c>Urls</c> once started.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var dataPath = builder.Configuration["data"] is { Length: > 0 } data
            ? Path.GetFullPath(data)
            : Path.Combine(AppContext.BaseDirectory, "data.json");

        builder.Services.AddSingleton(ServerData.Load(dataPath));
        builder.Services.AddSingleton<ServerMemory>();

        var app = builder.Build();

        app.Lifetime.ApplicationStarted.Register(() =>
        {
            foreach (var url in app.Urls)
            {
                RequestLog.Print($"listening: {url}");
            }
        });

        app.UseRequestLog();
        app.UseBearerCheck();
        app.MapAudioRelay();
        app.MapApi();

        return app;
    }

    /// <summary>
    /// Every API request needs a bearer JWT that names a user of the data and whose exp has not passed; else 401.
    /// </summary>
    private static void UseBearerCheck(this WebApplication app)
    {
        var data = app.Services.GetRequiredService<ServerData>();

        app.Use(async (context, next) =>
        {
            if (!context.Request.Path.StartsWithSegments("/api"))
            {
                await next(context).ConfigureAwait(false);
                return;
            }

            var token = BearerToken.FromHeader(context.Request.Headers.Authorization);
            var found = token is { IsExpired: false } ? data.FindUser(token.UserId, token.MemberId) : null;

            if (found is null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            context.Items[typeof(Caller)] = new Caller(found.Value.Tenant, found.Value.User);
            await next(context).ConfigureAwait(false);
        });
    }

    private static void MapApi(this WebApplication app)
    {
        var api = app.MapGroup("/api/v1");

        api.MapGet("/Tenants/Settings", (HttpContext context) => Caller.Of(context).Tenant.Settings);

        api.MapGet("/Token/Validate", (ServerData data) => data.AppVersions);

        api.MapPut("/Devices", (HttpContext context, ServerMemory memory, [FromBody] JsonElement device) =>
        {
            var user = Caller.Of(context).User;
            var key = device.ValueKind == JsonValueKind.Object
                && device.TryGetProperty("registrationId", out var registrationId)
                && registrationId.ValueKind == JsonValueKind.String
                && registrationId.GetString() is { Length: > 0 } id
                    ? id
                    : $"user:{user.UserId}/{user.MemberId}";

            memory.Devices[key] = device.Clone();
            return Results.Ok();
        });

        api.MapGet("/Geofences", (HttpContext context) => new { Items = Caller.Of(context).Tenant.Geofences });

        api.MapPatch("/GroupMembers", (HttpContext context, ServerMemory memory, [FromBody] List<AvailabilityPatch> patches) =>
        {
            var memberId = Caller.Of(context).User.MemberId;
            memory.Patches.Enqueue((memberId, patches));
            return Results.Ok();
        });

        api.MapGet("/GroupMembers/{id:int}", (HttpContext context, int id) =>
            Caller.Of(context).Tenant.Users.FirstOrDefault(user => id > 0 && user.MemberId == id) is { } member
                ? Results.Ok(member.GroupMembers)
                : Results.NotFound());
    }

    /// <summary>The user whose token the request carries, with that user's tenant.</summary>
    private sealed record Caller(Tenant Tenant, User User)
    {
        public static Caller Of(HttpContext context) => (Caller)context.Items[typeof(Caller)]!;
    }
}
