// Stand-in for the interactive sign-in library (MSAL): the public client that App.Core builds and the
// Android app signs in with. There is no sign-in service here, so an interactive sign-in completes at
// once with an unsigned ID token made from the client id and the requested scopes.
using System.Text;
using System.Text.Json;

namespace Microsoft.Identity.Client;

public interface IPublicClientApplication
{
    AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
}

public sealed class PublicClientApplicationBuilder
{
    private readonly string _clientId;

    private PublicClientApplicationBuilder(string clientId)
    {
        _clientId = clientId;
    }

    public static PublicClientApplicationBuilder Create(string clientId)
    {
        if (string.IsNullOrWhiteSpace(clientId))
        {
            throw new ArgumentNullException(nameof(clientId));
        }

        return new PublicClientApplicationBuilder(clientId);
    }

    public IPublicClientApplication Build()
    {
        return new PublicClientApplication(_clientId);
    }
}

internal sealed class PublicClientApplication(string clientId) : IPublicClientApplication
{
    public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes)
    {
        return new AcquireTokenInteractiveParameterBuilder(clientId, scopes.ToArray());
    }
}

public sealed class AcquireTokenInteractiveParameterBuilder
{
    private readonly string _clientId;
    private readonly string[] _scopes;
    private object? _parent;

    internal AcquireTokenInteractiveParameterBuilder(string clientId, string[] scopes)
    {
        _clientId = clientId;
        _scopes = scopes;
    }

    /// <summary>
    /// The activity the sign-in page is shown over.
    /// </summary>
    public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(object? parent)
    {
        _parent = parent;
        return this;
    }

    public AcquireTokenInteractiveParameterBuilder WithUseEmbeddedWebView(bool useEmbeddedWebView)
    {
        return this;
    }

    public Task<AuthenticationResult> ExecuteAsync()
    {
        // An interactive sign-in needs an activity to show its page over.
        if (_parent is null)
        {
            throw new MsalClientException("activity_required", "A parent activity is required for an interactive sign-in.");
        }

        var header = new { alg = "none", typ = "JWT" };
        var payload = new
        {
            aud = _clientId,
            scp = string.Join(' ', _scopes),
            iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
        };
        var idToken = $"{Encode(header)}.{Encode(payload)}.";

        return Task.FromResult(new AuthenticationResult(idToken));
    }

    private static string Encode(object value)
    {
        return Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(value))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

public sealed class AuthenticationResult
{
    internal AuthenticationResult(string idToken)
    {
        IdToken = idToken;
    }

    public string IdToken { get; }
}
