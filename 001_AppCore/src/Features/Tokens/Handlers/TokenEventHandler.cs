using System.Text.Json.Nodes;
using App.Core.Features.Tokens.Services;
using App.Core.Utilities.Events.Extensions;
using App.Core.Utilities.Events.Interfaces;
using App.Core.Utilities.Extensions;

namespace App.Core.Features.Tokens.Handlers;

/// <summary>
/// Answers "token.setAsync", which the watch handlers only react to; other names return null.
/// </summary>
internal sealed class TokenEventHandler : IEventHandler
{
    private readonly TokenService _tokenService;

    public TokenEventHandler(TokenService tokenService)
    {
        _tokenService = tokenService;
    }

    public Task<object?> EventAsync(string name, JsonNode node)
    {
        return name switch
        {
            "token.setAsync" => SetAsync(node.FromJson<TokenSetRequest>()).AsEvent(),
            _ => null
        };
    }

    /// <summary>
    /// The token is stored before the completed task is returned.
    /// </summary>
    private Task SetAsync(TokenSetRequest model)
    {
        _tokenService.Set(model.Token);

        return Task.CompletedTask;
    }
}
