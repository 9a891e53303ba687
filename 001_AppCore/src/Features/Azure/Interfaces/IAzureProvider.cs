/*
 * Contract for getting a string with a given MSAL client and scopes.
 */
using Microsoft.Identity.Client;

namespace App.Core.Features.Azure.Interfaces;

public interface IAzureProvider
{
    Task<string> GetAsync(IPublicClientApplication client, string[] scopes);
}
