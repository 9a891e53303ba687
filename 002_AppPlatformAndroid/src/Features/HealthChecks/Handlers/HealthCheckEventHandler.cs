/*
 * Answers the event healthCheck.documentAsync by reading a bundled Android asset, whose path comes
 * from the request's Src, and returning its full text. Any other event name yields null instead of
 * a task.
 */
using Android.Content;
using App.Core.Features.HealthChecks;
using App.Core.Utilities.Dependencies.Providers;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;
using System.Text.Json.Nodes;
using JsonNode = System.Text.Json.Nodes.JsonNode;

namespace App.Platform.Android.Features.HealthChecks.Handlers;

internal sealed class HealthCheckEventHandler(InstanceProvider instanceProvider) : IEventHandler
{
    #region Methods

    public Task<object?> EventAsync(string name, JsonNode? node)
    {
        return name switch
        {
            "healthCheck.documentAsync" => DocumentAsync(node.FromJson<HealthCheckDocumentModel>()).AsEvent(),
            _ => null
        };
    }

    private async Task<string> DocumentAsync(HealthCheckDocumentModel request)
    {
        // With no Context there are no assets to read, so a plain exception is thrown; a Src that
        // names no asset makes Open throw as well.
        var assets = instanceProvider.Get<Context>()?.Assets ?? throw new Exception();
        await using var stream = assets.Open(request.Src);

        using var reader = new StreamReader(stream);

        return await reader.ReadToEndAsync();
    }

    #endregion
}
