/*
 * Holds compile-time constants for the Android layer: three string identifiers for channels and
 * three integer codes.
 */
namespace App.Platform.Android;

internal static class Constants
{
    public const string ChannelAlertId = "8b7491b4-1b63-493b-986c-fd34b4c410eb";
    public const string ChannelMessageId = "355c0a83-8b77-40c1-b47c-e114681ed436";
    public const string ChannelSystemId = "c25d0fae-f0a4-4d32-92d2-a789bff7efd5";
    public const int ForegroundGeofences = 3;
    public const int ForegroundMetrics = 4;
    public const int IntentGeofences = 1000;
}
