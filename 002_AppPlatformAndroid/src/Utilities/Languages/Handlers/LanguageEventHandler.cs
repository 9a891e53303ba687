/*
 * Answers the page's language.getAsync request with the default locale's language code, e.g. "en";
 * any other event name yields null instead of a task.
 */
using Java.Util;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using System.Text.Json.Nodes;

namespace App.Platform.Android.Utilities.Languages.Handlers;

internal sealed class LanguageEventHandler : IEventHandler
{
    public Task<object?> EventAsync(string name, JsonNode? node) => name switch
    {
        "language.getAsync" => GetAsync().AsEvent(),
        _ => null,
    };

    private static Task<string?> GetAsync()
    {
        string? language = Locale.Default.Language;
        return Task.FromResult(language);
    }
}
