// Stand-in for the interactive sign-in library (MSAL): the hook the activity hands its results to, so
// that a sign-in shown in another activity can finish.
namespace Microsoft.Identity.Client;

public static class AuthenticationContinuationHelper
{
    /// <summary>
    /// The stand-in signs in inside the calling activity (embedded web view), so no sign-in waits
    /// for another activity's result and there is nothing to continue.
    /// </summary>
    public static void SetAuthenticationContinuationEventArgs(int requestCode, object resultCode, object? data)
    {
    }
}
