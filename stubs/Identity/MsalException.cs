// Stand-in for the interactive sign-in library (MSAL): the errors a sign-in fails with.
namespace Microsoft.Identity.Client;

public class MsalException : Exception
{
    public MsalException(string errorCode, string errorMessage) : base($"{errorCode}: {errorMessage}")
    {
    }
}

public class MsalClientException : MsalException
{
    public MsalClientException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
    {
    }
}
