using System.Text.RegularExpressions;

namespace App.Core.Utilities.Versioning;

public static class VersionComparer
{
    private static readonly Regex Pattern = new(@"^(\d+)(?:\.(\d+))?(?:\.(\d+))?");

    /// <summary>
    /// Empty or null versions count as 0, so any real version is greater or equal to an empty one.
    /// </summary>
    public static bool GreaterOrEqual(string packageVersion, string compareVersion)
    {
        return ParseVersion(packageVersion) >= ParseVersion(compareVersion);
    }

    private static Version ParseVersion(string version)
    {
        if (string.IsNullOrEmpty(version))
        {
            return new Version(0, 0, 0);
        }

        // A missing part, such as the patch of "1.2", counts as 0; a suffix such as "-beta" after
        // the numbers is left out.
        var match = Pattern.Match(version);
        int.TryParse(match.Groups[1].Value, out var major);
        int.TryParse(match.Groups[2].Value, out var minor);
        int.TryParse(match.Groups[3].Value, out var patch);
        // Compares part by part, e.g. 1.10.0 is greater than 1.9.0 and less than 2.0.0.
        return new Version(major, minor, patch);
    }
}
