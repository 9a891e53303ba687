/*
 * Tests the file-backed log that LoggerService exposes through AccessAsync. Events written one at
 * a time come back newest first from ReadReverseAsync. A write that pushes the file past its size
 * limit keeps only the newest three quarters of the lines.
 */
using App.Core.Features.Logging;
using App.Core.Features.Logging.Extensions;
using App.Core.Features.Logging.Services;
using App.Core.Utilities.Extensions;

namespace App.Tests;

public sealed class LogTests
{
    [Theory]
    [InlineData(5, "e5,e4,e3")]
    public async Task ReadReverseKeepsTheNewestFirst(int written, string expected)
    {
        var log = new LoggerService(new Files());
        for (var i = 1; i <= written; i++)
        {
            var @event = new LoggerEvent { FullName = $"e{i}" };
            await log.AccessAsync(a => a.WriteAsync(@event));
        }

        // Asking for 3 of the 5 events returns only the last three written, so e5 comes first and
        // e1 and e2 are left out.
        var events = await log.AccessAsync(a => a.ReadReverseAsync(3));

        Assert.Equal(expected, string.Join(",", events.Select(e => e.FullName)));
    }

    [Fact]
    public async Task RotationDropsTheOldestQuarter()
    {
        var files = new Files();
        var path = Path.Combine(files.Folder, "moonshine.log");
        var padding = new string('x', 64 * 1024);
        // 99 lines of 64 KB pass the 5 MB threshold once one more line is written.
        await File.WriteAllLinesAsync(path, Enumerable.Range(0, 99)
            .Select(i => new LoggerEvent { FullName = $"e{i}", Properties = { ["pad"] = padding } }.ToJson()));

        await new LoggerService(files).AccessAsync(a => a.WriteAsync(new LoggerEvent { FullName = "last" }));

        var names = (await File.ReadAllLinesAsync(path)).Select(line => line.FromJson<LoggerEvent>().FullName).ToList();
        // The 99 seeded lines plus the new one make 100. Dropping the oldest quarter removes e0
        // through e24, so 75 lines remain, from e25 to the event just written.
        Assert.Equal(75, names.Count);
        Assert.Equal(("e25", "last"), (names[0], names[^1]));
    }
}
