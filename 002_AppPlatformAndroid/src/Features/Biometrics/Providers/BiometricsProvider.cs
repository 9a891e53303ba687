/*
 * Shows the Android biometric prompt and returns its outcome as a BiometricsStatus task.
 * RequestAsync first checks what the device supports. It then either shows a biometric prompt,
 * which falls back to a device-credential prompt on any result other than success, or goes
 * straight to the device-credential prompt. Each prompt completes its own TaskCompletionSource
 * through BiometricAuthenticationCallback, and each is started on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Security.Keystore;

using App.Core.Features.Biometrics;
using App.Core.Features.Biometrics.Interfaces;
using App.Core.Resources;
using App.Core.Utilities.Dependencies.Providers;
using App.Platform.Android.Features.Biometrics.Utilities;

using AndroidX.Biometric;
using AndroidX.Core.Content;

using Java.Security;
using Java.Util.Concurrent;

using System.Threading.Tasks;

using AndroidBiometricPrompt = AndroidX.Biometric.BiometricPrompt;

namespace App.Platform.Android.Features.Biometrics.Providers;

public sealed class BiometricsProvider(
    InstanceProvider instanceProvider) : IBiometricsProvider
{
    private readonly InstanceProvider _instanceProvider = instanceProvider;

    /// <summary>
    /// Reports Unsupported when neither biometrics nor device credential is usable; otherwise
    /// tries biometrics first when available.
    /// </summary>
    public Task<BiometricsStatus> RequestAsync()
    {
        // Prompts need a live activity, so with none available the call throws instead of
        // returning a status.
        var activity = _instanceProvider.Get<Activity>() ?? throw new Java.Lang.Exception();
        var manager = BiometricManager.From(activity);
        // This is a combined check: if neither weak biometrics nor the device credential can
        // authenticate, no prompt is shown and the result is Unsupported at once.
        if (manager.CanAuthenticate(BiometricManager.Authenticators.BiometricWeak | BiometricManager.Authenticators.DeviceCredential) != BiometricManager.BiometricSuccess)
            return Task.FromResult(BiometricsStatus.Unsupported);
        return manager.CanAuthenticate(BiometricManager.Authenticators.BiometricWeak) != BiometricManager.BiometricSuccess
            ? RequestDeviceCredentials(activity)
            : RequestBiometrics(activity);
    }

    private Task<BiometricsStatus> RequestBiometrics(Activity activity)
    {
        var tcs = new TaskCompletionSource<BiometricsStatus>();
        var executor = ContextCompat.GetMainExecutor(activity);
        // The cast requires the current activity to be an AppCompatActivity; any other activity
        // type makes it throw InvalidCastException.
        var prompt = new AndroidBiometricPrompt((AndroidX.AppCompat.App.AppCompatActivity)activity, executor, new BiometricAuthenticationCallback(tcs));
        var promptInfo = new AndroidBiometricPrompt.PromptInfo.Builder()
            .SetTitle(Language.Get("Authentication"))
            .SetDescription(Language.Get("BiometricsDescription"))
            .SetNegativeButtonText(Language.Get("Cancel"))
            .Build();
        activity.RunOnUiThread(() => prompt.Authenticate(promptInfo));
        // Any result other than success, including the user tapping Cancel, leads to a second
        // prompt for the device credential. The final status therefore comes from that prompt.
        return tcs.Task.ContinueWith(task => task.Result is not BiometricsStatus.Success
            ? RequestDeviceCredentials(activity)
            : Task.FromResult(task.Result)).Unwrap();
    }

    private Task<BiometricsStatus> RequestDeviceCredentials(Activity activity)
    {
        var tcs = new TaskCompletionSource<BiometricsStatus>();
        var executor = ContextCompat.GetMainExecutor(activity);
        var prompt = new AndroidBiometricPrompt((AndroidX.AppCompat.App.AppCompatActivity)activity, executor, new BiometricAuthenticationCallback(tcs));
        var promptInfo = new AndroidBiometricPrompt.PromptInfo.Builder()
            .SetTitle(Language.Get("Authentication"))
            .SetDescription(Language.Get("DeviceCredentialsDescription"))
            // Below API 30 the device credential is a supported choice only together with biometrics.
            .SetAllowedAuthenticators(OperatingSystem.IsAndroidVersionAtLeast(30)
                ? BiometricManager.Authenticators.DeviceCredential
                : BiometricManager.Authenticators.BiometricWeak | BiometricManager.Authenticators.DeviceCredential)
            .Build();
        activity.RunOnUiThread(() => prompt.Authenticate(promptInfo));
        // There is no fallback here, so whatever the callback reports, Success or Canceled, is the
        // final result.
        return tcs.Task;
    }
}
