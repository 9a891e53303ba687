/*
 * Gets an ID token interactively through MSAL, showing sign-in in an embedded web view whose
 * parent is the activity taken from InstanceProvider.
 */
using App.Core.Features.Azure.Interfaces;
using App.Core.Utilities.Dependencies.Providers;

using Microsoft.Identity.Client;

using System.Threading.Tasks;

namespace App.Platform.Android.Features.Azure.Providers;

internal sealed class AzureProvider(InstanceProvider instanceProvider) : IAzureProvider
{
    private readonly InstanceProvider _instanceProvider = instanceProvider;

    public async Task<string?> GetAsync(
        IPublicClientApplication client,
        string[] scopes)
    {
        try
        {
            var result = await client.AcquireTokenInteractive(scopes)
                .WithParentActivityOrWindow(_instanceProvider.Get<global::Android.App.Activity>())
                .WithUseEmbeddedWebView(true)
                .ExecuteAsync()
                .ConfigureAwait(false);
            return result.IdToken;
        }
        catch (MsalException)
        {
            // Any MSAL failure, including the user cancelling sign-in, comes back as null instead
            // of an exception, so callers must treat null as no token.
            return null;
        }
    }
}
