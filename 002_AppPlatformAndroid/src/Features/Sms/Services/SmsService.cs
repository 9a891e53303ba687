/*
 * Supports SMS code retrieval through the SMS Retriever API. GetHashKey builds an 11-character key
 * from the package name and the first signing certificate. RetrieveCodeAsync starts the retriever
 * and waits for a code. Each waiting call is stored under its own 30-second
 * CancellationTokenSource. OnCodeReceived completes and removes every stored call with the same
 * code. Expire completes a call that is still waiting with null.
 */
using System.Collections.Concurrent;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Extensions;
using Android.Util;
using App.Core.Utilities.Dependencies.Providers;
using Java.Security;
using Java.Util;
using Java.Util.Concurrent;

namespace App.Platform.Android.Features.Sms.Services;

internal sealed class SmsService
{

    private readonly InstanceProvider _instanceProvider;

    /// <summary>
    /// The key is the request's own timeout source, so Expire removes exactly its own entry and no
    /// other.
    /// </summary>
    private readonly ConcurrentDictionary<CancellationTokenSource, TaskCompletionSource<string?>> _requests;

    public SmsService(InstanceProvider instanceProvider)
    {
        _instanceProvider = instanceProvider;
        _requests = new ConcurrentDictionary<CancellationTokenSource, TaskCompletionSource<string?>>();
    }

    public string? GetHashKey()
    {
        
        var context = _instanceProvider.Get<Context>();
        var packageInfo = GetPackageInfo(context);
        var signatures = packageInfo?.SigningInfo?.GetSigningCertificateHistory();
        if (signatures == null || signatures.Length == 0)
        {
            return null;
        }
        
        var signatureChars = signatures[0].ToCharsString();
        // The hashed input is the package name, one space, and the first certificate's character
        // string.
        var toBeHashed = context?.PackageName + " " + signatureChars;

        // Hash
        var messageDigest = MessageDigest.GetInstance("SHA-256");
        messageDigest.Update(Encoding.UTF8.GetBytes(toBeHashed)); 
        // The first 9 digest bytes are 72 bits, which encode to exactly 12 Base64 characters
        // without padding; the next step keeps the first 11.
        var hash = global::Android.Util.Base64.EncodeToString(Arrays.CopyOfRange(messageDigest.Digest(), 0, 9), Base64Flags.NoPadding | Base64Flags.NoWrap);

        // Hash key
        return hash?.Substring(0, 11);
        
    }

    public void OnCodeReceived(string code)
    {
        // Drains all pending requests. TryRemove decides ownership, so an entry that Expire or
        // another caller has already taken is not completed twice.
        while (true)
        {
            var key = _requests.Keys.FirstOrDefault();
            if (key == null || !_requests.ContainsKey(key) || !_requests.TryRemove(key, out var src))
            {
                break;
            }
            src.TrySetResult(code);
        }
    }

    public async Task<string?> RetrieveCodeAsync()
    {

        var context = _instanceProvider.Get<Context>();
        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // RunContinuationsAsynchronously keeps awaiting callers from resuming inline on the thread
        // that calls TrySetResult.
        var tcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (context == null || !_requests.TryAdd(cts, tcs))
        {
            return null;
        }
        
        // Registered before the retriever starts. If no code arrives, or StartSmsRetriever throws,
        // the entry is still removed after 30 seconds.
        cts.Token.Register(() => Expire(cts));
        await SmsRetriever.GetClient(context).StartSmsRetriever().AsAsync().ConfigureAwait(false);
        
        return await tcs.Task.ConfigureAwait(false);
        
    }

    private void Expire(CancellationTokenSource cts)
    {
        
        if (!_requests.TryRemove(cts, out var tcs))
        {
            return;
        }
        
        tcs.TrySetResult(null);
        
    }

    private static PackageInfo? GetPackageInfo(Context? context)
    {
        if (context == null || context.PackageName == null || context.PackageManager == null)
        {
            return null;
        }
        // API 33 and later need the PackageInfoFlags overload; older versions take the flag value
        // directly.
        return OperatingSystem.IsAndroidVersionAtLeast(33) 
                   ? context.PackageManager.GetPackageInfo(context.PackageName, PackageManager.PackageInfoFlags.Of((long)PackageInfoFlags.SigningCertificates))
                   : context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.SigningCertificates);
    }

}
