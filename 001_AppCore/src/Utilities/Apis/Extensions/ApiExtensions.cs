using System.Net;
using Refit;

namespace App.Core.Utilities.Apis.Extensions;

public static class ApiExtensions
{
    /// <summary>
    /// A request that throws, because no answer came, becomes a response with status code 0.
    /// </summary>
    public static async Task<IApiResponse> OrDefault(this Task<IApiResponse> source)
    {
        try
        {
            return await source.ConfigureAwait(false);
        }
        catch (Exception)
        {
            return NoAnswer<object>();
        }
    }

    /// <summary>
    /// A request that throws, because no answer came, becomes a response with status code 0 and no
    /// content.
    /// </summary>
    public static async Task<IApiResponse<T>> OrDefault<T>(this Task<IApiResponse<T>> source)
    {
        try
        {
            return await source.ConfigureAwait(false);
        }
        catch (Exception)
        {
            return NoAnswer<T>();
        }
    }

    private static ApiResponse<T> NoAnswer<T>()
    {
        var httpResponseMessage = new HttpResponseMessage((HttpStatusCode)0);
        var refitSettings = new RefitSettings();

        return new ApiResponse<T>(httpResponseMessage, default, refitSettings);
    }
}
