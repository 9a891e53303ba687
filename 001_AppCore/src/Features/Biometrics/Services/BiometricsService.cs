/*
 * Keeps the biometrics flag in storage under the "Biometrics" key as bool text. Tenant settings
 * can force the flag, and the web view is notified only when the value changes.
 */
using System.Text.Json.Nodes;
using App.Core.Features.Data.Interfaces;
using App.Core.Features.Tenant.Apis.Models;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Interfaces;

namespace App.Core.Features.Biometrics.Services;

public sealed class BiometricsService
{
    private readonly IEventService _eventService;
    private readonly IStorageProvider _storageProvider;
    public BiometricsService(IEventService eventService, IStorageProvider storageProvider)
    {
        _eventService = eventService;
        _storageProvider = storageProvider;
    }

    public bool IsEnabled
    {
        // Compares the stored text to "True" without regard to case, so any other text reads as
        // false.
        get => _storageProvider.Get("Biometrics").Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase);
        set => _storageProvider.Set("Biometrics", value.ToString());
    }

    public void UpdateWith(TenantSettingsViewModel tenantSettings)
    {
        // Null settings, or a value that already matches, return early without sending an event.
        if (tenantSettings == null || IsEnabled == tenantSettings.App.ForceBiometrics)
        {
            return;
        }

        IsEnabled = tenantSettings.App.ForceBiometrics;

        _eventService.Send(new WebViewEvent() { Name = "biometrics", Value = JsonValue.Create(IsEnabled) });
    }
}
