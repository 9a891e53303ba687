/*
 * Gives the logging code the absolute path of the app's private files directory, or null when no
 * Android Context is available.
 */
using Android.Content;
using App.Core.Features.Logging.Interfaces;
using App.Core.Utilities.Dependencies.Providers;

namespace App.Platform.Android.Features.Logging.Providers;

internal sealed class FileSystemProvider(InstanceProvider instanceProvider) : IFileSystemProvider
{
    #region Methods

    public string? GetFilePath()
    {
        return instanceProvider.Get<Context>()?.FilesDir?.AbsolutePath;
    }

    #endregion
}
