using System.Net.Http.Headers;
using App.Core.Features.Data.Interfaces;
using Refit;

namespace App.Core.Utilities.Apis.Providers;

/// <summary>
/// Makes the Refit clients of the backend API. The stored "baseUrl" and "token" are read each time a
/// request is sent, so a client made before the page sets them still reaches the right server.
/// </summary>
public sealed class HttpProvider
{
    private readonly IStorageProvider _storageProvider;

    public HttpProvider(IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider;
    }

    /// <summary>
    /// Refit's default content serializer is System.Text.Json with camelCase names.
    /// </summary>
    public T For<T>()
    {
        // Refit needs a base address to build requests; the handler swaps in the stored one.
        var httpClient = new HttpClient(new StorageHandler(_storageProvider))
        {
            BaseAddress = new Uri("http://localhost")
        };

        return RestService.For<T>(httpClient);
    }

    private sealed class StorageHandler : DelegatingHandler
    {
        private readonly IStorageProvider _storageProvider;

        public StorageHandler(IStorageProvider storageProvider) : base(new HttpClientHandler())
        {
            _storageProvider = storageProvider;
        }

        /// <summary>
        /// For example, a stored "https://api.example.com/x" and "/api/v1/Geofences" give
        /// "https://api.example.com/x/api/v1/Geofences". An empty base URL fails the request.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var baseUrl = _storageProvider.Get("baseUrl");
            var token = _storageProvider.Get("token");

            request.RequestUri = new Uri(baseUrl.TrimEnd('/') + request.RequestUri!.PathAndQuery);

            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
