using Java.Lang;

using System.Threading.Tasks;

using AndroidBiometricPrompt = AndroidX.Biometric.BiometricPrompt;

namespace App.Platform.Android.Features.Biometrics.Utilities;

/// <summary>
/// Maps prompt callbacks onto the task; TrySetResult keeps only the first outcome, so a later
/// callback cannot throw.
/// </summary>
public class BiometricAuthenticationCallback(TaskCompletionSource<Core.Features.Biometrics.BiometricsStatus> tcs) : AndroidBiometricPrompt.AuthenticationCallback
{
    public override void OnAuthenticationError(
        int errorCode,
        ICharSequence errString) =>
        tcs.TrySetResult(Core.Features.Biometrics.BiometricsStatus.Canceled);

    /// <summary>
    /// An unrecognised attempt leaves the prompt open for a retry, so it ends nothing; the outcome
    /// comes with success or an error.
    /// </summary>
    public override void OnAuthenticationFailed()
    {
    }

    public override void OnAuthenticationSucceeded(AndroidBiometricPrompt.AuthenticationResult result) =>
        tcs.TrySetResult(Core.Features.Biometrics.BiometricsStatus.Success);
}
