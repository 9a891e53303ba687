/*
 * Hashes a log event's level, full name and properties into an uppercase hex MD5 digest, so
 * identical events get identical keys.
 */
using System.Security.Cryptography;
using System.Text;

namespace App.Core.Features.Logging.Extensions;

public static class EventExtensions
{
    public static string DeriveUniqueHash(this LoggerEvent @event)
    {
        using var md5 = MD5.Create();

        var bytes = Encoding.UTF8.GetBytes(@event.Level + "." + @event.FullName);

        md5.TransformBlock(bytes, 0, bytes.Length, bytes, 0);

        // Sorting by key makes the hash independent of property order; keys and values are fed in
        // with no separator between them.
        foreach (var (key, value) in @event.Properties.OrderBy(kvp => kvp.Key))
        {
            var keyBytes   = Encoding.UTF8.GetBytes(key);
            var valueBytes = Encoding.UTF8.GetBytes(value);

            md5.TransformBlock(keyBytes, 0, keyBytes.Length, keyBytes, 0);
            md5.TransformBlock(valueBytes, 0, valueBytes.Length, valueBytes, 0);
        }

        md5.TransformFinalBlock([], 0, 0);

        return Convert.ToHexString(md5.Hash ?? []);
    }
}
