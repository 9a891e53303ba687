using System.Text.RegularExpressions;

namespace App.Core.Utilities.Versioning;

public static class VersionComparer
{
    private static readonly Regex Pattern = new(@"^(\d+)\.(\d+)\.(\d+)$");

    /// <summary>
    /// Empty or null versions count as 0, so any real version is greater or equal to an empty one.
    /// </summary>
    public static bool GreaterOrEqual(string packageVersion, string compareVersion)
    {
        return ParseInt(packageVersion) >= ParseInt(compareVersion);
    }

    private static int ParseInt(string version)
    {
        if (string.IsNullOrEmpty(version))
        {
            return 0;
        }

        var match = Pattern.Match(version);
        var major = int.Parse(match.Groups[1].Value);
        var minor = int.Parse(match.Groups[2].Value);
        var patch = int.Parse(match.Groups[3].Value);
        // Packs parts into one number, e.g. 1.2.3 becomes 1203; a minor of 10 or more overlaps the
        // next major.
        return major * 1000 + minor * 100 + patch;
    }
}
