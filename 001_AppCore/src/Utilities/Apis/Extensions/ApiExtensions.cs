using System.Net;
using Refit;

namespace App.Core.Utilities.Apis.Extensions;

public static class ApiExtensions
{
    /// <summary>
    /// A request that got no answer, whether Refit caught the failure or it was thrown, becomes a
    /// response with status code 0.
    /// </summary>
    public static async Task<IApiResponse> OrDefault(this Task<IApiResponse> source)
    {
        try
        {
            var response = await source.ConfigureAwait(false);

            return response.IsReceived ? response : NoAnswer<object>(response.RequestMessage);
        }
        catch (Exception)
        {
            return NoAnswer<object>(null);
        }
    }

    /// <summary>
    /// A request that got no answer, whether Refit caught the failure or it was thrown, becomes a
    /// response with status code 0 and no content.
    /// </summary>
    public static async Task<IApiResponse<T>> OrDefault<T>(this Task<IApiResponse<T>> source)
    {
        try
        {
            var response = await source.ConfigureAwait(false);

            return response.IsReceived ? response : NoAnswer<T>(response.RequestMessage);
        }
        catch (Exception)
        {
            return NoAnswer<T>(null);
        }
    }

    /// <summary>
    /// Refit takes a response only together with the request it answers.
    /// </summary>
    private static ApiResponse<T> NoAnswer<T>(HttpRequestMessage? request)
    {
        var httpResponseMessage = new HttpResponseMessage((HttpStatusCode)0) { RequestMessage = request ?? new HttpRequestMessage() };
        var refitSettings = new RefitSettings();

        return new ApiResponse<T>(httpResponseMessage, default, refitSettings);
    }
}
