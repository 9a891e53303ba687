/*
 * Builds one MSAL public client in the constructor and reuses it on every GetAsync call. Each call
 * passes that client and the User.Read scope to the injected provider.
 */
using App.Core.Features.Azure.Interfaces;
using Microsoft.Identity.Client;

namespace App.Core.Features.Azure.Services;

internal sealed class AzureService
{
    private readonly IPublicClientApplication _client;
    private readonly IAzureProvider _provider;
    public AzureService(IAzureProvider provider)
    {
        _client = PublicClientApplicationBuilder.Create("00000000-0000-0000-0000-000000000000").Build();
        _provider = provider;
    }

    public async Task<string> GetAsync()
    {
        var scopes = new string[] { "User.Read" };

        return await _provider.GetAsync(_client, scopes).ConfigureAwait(false);
    }
}
