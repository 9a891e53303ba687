/*
 * Answers the "data.getAsync" and "data.setAsync" events by reading or writing a string value
 * under a key in the injected storage provider. Each event first deserialises its JSON node into
 * the matching request model.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using App.Core.Features.Data.Interfaces;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;

namespace App.Core.Features.Data.Handlers;

internal sealed class DataEventHandler : IEventHandler
{
    private readonly IStorageProvider _storageProvider;

    public DataEventHandler(IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider;
    }

    public Task<object> EventAsync(string name, JsonNode node)
    {
        // Any other event name yields null rather than a task.
        return name switch
        {
            "data.getAsync" => GetAsync(node.FromJson<DataGetRequest>())
                .AsEvent(),
            "data.setAsync" => SetAsync(node.FromJson<DataSetRequest>())
                .AsEvent(),
            _ => null
        };
    }

    /// <summary>
    /// The storage call is synchronous, so the value is wrapped in an already completed task;
    /// SetAsync does the same with Task.CompletedTask.
    /// </summary>
    private Task<string> GetAsync(DataGetRequest model)
    {
        var value = _storageProvider.Get(model.Key);

        return Task.FromResult(value);
    }

    private Task SetAsync(DataSetRequest model)
    {
        _storageProvider.Set(model.Key, model.Value);

        return Task.CompletedTask;
    }
}
