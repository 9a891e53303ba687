using System.Text.RegularExpressions;

namespace App.Core.Utilities.Web;

public static partial class Constants
{
    public const string GoogleMapsAppUrlFormat = "comgooglemaps://?q={0},{1}";
    public const string GoogleMapsWebUrlFormat = "https://maps.google.com/?q={0},{1}";

    /// <summary>
    /// Matches only the scheme prefix, case-insensitively, so "MAILTO:" or "https:" with anything
    /// after it counts as external.
    /// </summary>
    [GeneratedRegex(@"^(?:mailto|sms|tel|https?)\:", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    public static partial Regex ExternalNavigationRegex();

    /// <summary>
    /// Latitude and longitude allow at most two integer digits each, and the longitude ends at a
    /// word boundary, so a longitude such as 120.5 does not match.
    /// </summary>
    [GeneratedRegex(@"^(?:geo)\:(?<lat>-?\d{1,2}(?:\.\d*)?),(?<lng>-?\d{1,2}(?:\.\d*)?)\b", RegexOptions.IgnoreCase | RegexOptions.Compiled)]
    public static partial Regex GeoUriRegex();
}
