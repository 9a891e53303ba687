/*
 * Line-based file helpers: one streams the lines of an existing file lazily, the others write
 * lines either after the file's current end or over a fresh file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace App.Core.Features.Logging.Utilities;

internal static class File
{
    public static async IAsyncEnumerable<String> ReadLinesAsync(String filePath)
    {
        // FileMode.Open throws if the file is missing; the stream stays open until enumeration
        // ends or the enumerator is disposed.
        await using var stream = new FileStream(filePath, FileMode.Open);
        using var reader = new StreamReader(stream);

        // Stops when ReadLineAsync returns null at the end of the file.
        while (await reader.ReadLineAsync().ConfigureAwait(false) is { } line)
        {
            yield return line;
        }
    }

    public static async Task AppendLinesAsync(
        String filePath,
        IEnumerable<String> lines)
    {
        // Append creates the file if it is absent and starts writing at its end.
        await using var stream = new FileStream(filePath, FileMode.Append);
        await using var writer = new StreamWriter(stream);

        foreach (String line in lines)
        {
            await writer.WriteLineAsync(line)
                .ConfigureAwait(false);
        }

        await writer.FlushAsync()
            .ConfigureAwait(false);
    }

    public static async Task WriteLinesAsync(
        String filePath,
        IEnumerable<String> lines)
    {
        // Create truncates an existing file, so its earlier contents are lost.
        await using var stream = new FileStream(filePath, FileMode.Create);
        await using var writer = new StreamWriter(stream);

        foreach (String line in lines)
        {
            await writer.WriteLineAsync(line)
                .ConfigureAwait(false);
        }

        await writer.FlushAsync()
            .ConfigureAwait(false);
    }
}
