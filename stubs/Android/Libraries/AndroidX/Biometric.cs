// Stand-in: AndroidX Biometric as the app calls it. Which authenticators can be used follows the device's
// `biometrics` (enrolled biometrics) and `screenlock` (a device credential) switches; a prompt is the
// device's prompt (StandIn.Device.PromptAsync) and its answer comes back on the callback's executor:
// pass -> succeeded, fail -> failed with the prompt shown again for another try, cancel -> error; no
// prompt, but an error, when none of the allowed authenticators is set up.
using Android.Content;
using AndroidX.AppCompat.App;
using Java.Lang;
using Java.Util.Concurrent;
using StandIn;

namespace AndroidX.Biometric;

public sealed class BiometricManager : Java.Lang.Object
{
    public const int BiometricSuccess = 0;
    private const int BiometricErrorNoneEnrolled = 11;

    private BiometricManager()
    {
    }

    public static BiometricManager From(Context context) => new();

    /// <summary>Success when one of the asked authenticators is set up on the device.</summary>
    public int CanAuthenticate(int authenticators) => IsSetUp(authenticators) ? BiometricSuccess : BiometricErrorNoneEnrolled;

    internal static bool IsSetUp(int authenticators) =>
        ((authenticators & Authenticators.BiometricWeak) != 0 && Device.Is("biometrics"))
        || ((authenticators & Authenticators.DeviceCredential) != 0 && Device.Is("screenlock"));

    public static class Authenticators
    {
        public const int BiometricWeak = 0x00FF;
        public const int DeviceCredential = 0x8000;
    }
}

public sealed class BiometricPrompt : Java.Lang.Object
{
    private const int ErrorUserCanceled = 10;
    private const int ErrorNoBiometrics = 11;
    private const int ErrorNegativeButton = 13;
    private const int ErrorNoDeviceCredential = 14;

    private readonly IExecutor _executor;
    private readonly AuthenticationCallback _callback;

    public BiometricPrompt(AppCompatActivity activity, IExecutor executor, AuthenticationCallback callback)
    {
        _executor = executor;
        _callback = callback;
    }

    /// <summary>
    /// Shows the prompt and returns at once; the answer comes later on the executor. With none of the
    /// allowed authenticators set up, no prompt shows and the error comes instead.
    /// </summary>
    public void Authenticate(PromptInfo info) => _ = AuthenticateAsync(info);

    private async System.Threading.Tasks.Task AuthenticateAsync(PromptInfo info)
    {
        Task<string> PromptAsync() => Device.PromptAsync(info.Title, info.Description ?? string.Empty);
        var answer = BiometricManager.IsSetUp(info.AllowedAuthenticators) ? await PromptAsync().ConfigureAwait(false) : null;
        while (answer == "fail")
        {
            _executor.Execute(new Callback(_callback.OnAuthenticationFailed));
            answer = await PromptAsync().ConfigureAwait(false);
        }
        _executor.Execute(new Callback(() =>
        {
            switch (answer)
            {
                case null when (info.AllowedAuthenticators & BiometricManager.Authenticators.DeviceCredential) != 0:
                    _callback.OnAuthenticationError(ErrorNoDeviceCredential, new Java.Lang.String("No PIN, pattern or password set."));
                    break;
                case null:
                    _callback.OnAuthenticationError(ErrorNoBiometrics, new Java.Lang.String("No biometrics enrolled."));
                    break;
                case "pass":
                    _callback.OnAuthenticationSucceeded(new AuthenticationResult());
                    break;
                default:
                    _callback.OnAuthenticationError(
                        info.NegativeButtonText is null ? ErrorUserCanceled : ErrorNegativeButton,
                        new Java.Lang.String(info.NegativeButtonText ?? "Authentication canceled by user."));
                    break;
            }
        }));
    }

    private sealed class Callback(Action action) : Java.Lang.Object, IRunnable
    {
        public void Run() => action();
    }

    public sealed class PromptInfo : Java.Lang.Object
    {
        private PromptInfo(string title, string? description, string? negativeButtonText, int allowedAuthenticators)
        {
            Title = title;
            Description = description;
            NegativeButtonText = negativeButtonText;
            AllowedAuthenticators = allowedAuthenticators;
        }

        internal string Title { get; }

        internal string? Description { get; }

        internal string? NegativeButtonText { get; }

        internal int AllowedAuthenticators { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private string _title = string.Empty;
            private string? _description;
            private string? _negativeButtonText;
            private int _allowedAuthenticators = BiometricManager.Authenticators.BiometricWeak;

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetDescription(string? description)
            {
                _description = description;
                return this;
            }

            public Builder SetNegativeButtonText(string negativeButtonText)
            {
                _negativeButtonText = negativeButtonText;
                return this;
            }

            public Builder SetAllowedAuthenticators(int allowedAuthenticators)
            {
                _allowedAuthenticators = allowedAuthenticators;
                return this;
            }

            /// <summary>As AndroidX: the device credential alone is an unsupported combination below API 30.</summary>
            public PromptInfo Build() =>
                _allowedAuthenticators == BiometricManager.Authenticators.DeviceCredential && !OperatingSystem.IsAndroidVersionAtLeast(30)
                    ? throw new IllegalArgumentException($"Authenticator combination is unsupported on API {(int)Android.OS.Build.VERSION.SdkInt}: DEVICE_CREDENTIAL")
                    : new(_title, _description, _negativeButtonText, _allowedAuthenticators);
        }
    }

    public abstract class AuthenticationCallback : Java.Lang.Object
    {
        public virtual void OnAuthenticationError(int errorCode, ICharSequence errString)
        {
        }

        public virtual void OnAuthenticationFailed()
        {
        }

        public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
        {
        }
    }

    public sealed class AuthenticationResult : Java.Lang.Object
    {
        internal AuthenticationResult()
        {
        }
    }
}
