/*
 * Stores string values by key in the app's private shared-preferences file named "Shared". It
 * takes the Context from InstanceProvider afresh on every call.
 */
using App.Core.Features.Data.Interfaces;
using App.Core.Utilities.Dependencies.Providers;

namespace App.Platform.Android.Features.Data.Providers;

internal sealed class StorageProvider(
    InstanceProvider instanceProvider) : IStorageProvider
{
    private readonly InstanceProvider _instanceProvider = instanceProvider;

    /// <summary>
    /// Returns an empty string when the key is missing or no Context is available, so callers
    /// cannot tell an absent value from an empty one.
    /// </summary>
    public string Get(
        string key) =>
        _instanceProvider.Get<global::Android.Content.Context>()?
            .GetSharedPreferences("Shared", global::Android.Content.FileCreationMode.Private)?
            .GetString(key, string.Empty) ?? string.Empty;

    public void Set(
        string key,
        string value)
    {
        // Null or empty values delete the key instead of being stored, which matches Get's empty
        // default. Commit writes synchronously. Without a Context the call does nothing.
        if (string.IsNullOrEmpty(value))
            _instanceProvider.Get<global::Android.Content.Context>()?
                .GetSharedPreferences("Shared", global::Android.Content.FileCreationMode.Private)?
                .Edit()?
                .Remove(key)?.Commit();
        else
            _instanceProvider.Get<global::Android.Content.Context>()?
                .GetSharedPreferences("Shared", global::Android.Content.FileCreationMode.Private)?
                .Edit()?
                .PutString(key, value)?.Commit();
    }
}
