/*
 * Kinds of health check: network, battery and power, location, microphone, notification settings,
 * app version limits and the background service.
 */
namespace App.Core.Features.HealthChecks;

public enum PermissionType
{
    NetworkBasic,

    NetworkDataSaverCellular,

    NetworkDataSaverWifi,

    BatteryOptimization,

    LowPowerMode,

    LocationSystem,

    LocationBasic,

    Microphone,

    NotificationBasic,

    NotificationChannel,

    CriticalAlerts,

    NotificationBanners,

    NotificationCenter,

    NotificationLockScreen,

    RecommendedAppVersion,

    MinimalAppVersion,

    BackgroundService
}
