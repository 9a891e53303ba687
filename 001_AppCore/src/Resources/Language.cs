using System.Globalization;
using System.Resources;

namespace App.Core.Resources;

/// <summary>
/// The app's texts by key, from Language.resx, for the current UI culture that MainActivity sets;
/// a culture without its own texts gets the English ones.
/// </summary>
public static class Language
{
    private static readonly ResourceManager ResourceManager = new("App.Core.Resources.Language", typeof(Language).Assembly);

    /// <summary>
    /// An unknown key comes back as itself.
    /// </summary>
    public static string Get(string key)
    {
        return ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
    }
}
