/*
 * Named-event contract; the handlers shown here return null for names they don't handle.
 */
using System.Text.Json.Nodes;

namespace App.Core.Utilities.Events.Interfaces;

public interface IEventHandler
{
    Task<object> EventAsync(string name, JsonNode node);
}
