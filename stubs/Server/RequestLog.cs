// Stand-in of the app's backend API: prints one line per request (method, path, status, body).
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;

namespace Server;

public static class RequestLog
{
    private static readonly JsonSerializerOptions Compact = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void UseRequestLog(this WebApplication app)
    {
        app.Use(async (context, next) =>
        {
            var request = context.Request;
            var body = string.Empty;

            // Upgrade (WebSocket) requests carry no body to read before they are handed over.
            if (context.Features.Get<IHttpRequestBodyDetectionFeature>()?.CanHaveBody == true && !context.WebSockets.IsWebSocketRequest)
            {
                request.EnableBuffering();
                body = await new StreamReader(request.Body).ReadToEndAsync(context.RequestAborted).ConfigureAwait(false);
                request.Body.Position = 0;
            }

            var status = 0;

            try
            {
                await next(context).ConfigureAwait(false);
                status = context.Response.StatusCode;
            }
            catch
            {
                status = StatusCodes.Status500InternalServerError;
                throw;
            }
            finally
            {
                Print($"{request.Method} {request.Path}{request.QueryString} {status} {Shorten(body)}".TrimEnd());
            }
        });
    }

    public static void Print(string line)
    {
        Console.Out.WriteLine(line);
        Console.Out.Flush();
    }

    /// <summary>A JSON body on one line; any other body with its line breaks as spaces.</summary>
    private static string Shorten(string body)
    {
        if (body.Length == 0)
        {
            return body;
        }

        try
        {
            using var json = JsonDocument.Parse(body);
            return JsonSerializer.Serialize(json.RootElement, Compact);
        }
        catch (JsonException)
        {
            return body.ReplaceLineEndings(" ");
        }
    }
}
