/*
 * Bit flags that can be combined; for example, 3 means both UpdateMetrics and UpdateGeofence.
 */
namespace App.Core.Features.SilentPush;

[Flags]
public enum Actions
{
    None           = 0,
    UpdateMetrics  = 1 << 0,
    UpdateGeofence = 1 << 1
}
