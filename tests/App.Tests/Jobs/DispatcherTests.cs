using System.Text.Json.Nodes;
using App.Core.Utilities.Events;
using App.Core.Utilities.Events.Interfaces;

namespace App.Tests.Jobs;

/// <summary>The rules by which a page message is handed to the handlers and answered (WebViewEventDispatcher, WebViewMessageHandler).</summary>
public sealed class DispatcherTests
{
    [Fact]
    public async Task UnknownNameAnswersNullAndAThrowingHandlerAnswersAnError()
    {
        await using var device = DeviceSession.Start();
        await device.WaitAsync("^page: loaded ");
        Assert.Null(await device.RequestAsync("nothing.here"));
        // The handler cannot read a number as its request: it throws.
        Assert.Equal("new Error()", (string?)await device.RequestAsync("data.setAsync", 5));
        Assert.Equal("", (string?)await device.RequestAsync("data.getAsync", new { key = "token" }));
    }

    [Fact]
    public async Task EveryHandlerRunsForTheMessageThatOneOfThemAnswers()
    {
        await using var device = DeviceSession.Start();
        await device.WaitAsync("^page: loaded ");
        await device.RequestAsync("data.setAsync", new { key = "Biometrics", value = "True" });
        await device.RequestAsync("token.setAsync", new { token = DeviceSession.Token(1, 11) });
        await device.WaitAsync("^service: MetricsComponent started$");
        Assert.True((bool)(await device.RequestAsync("biometrics.isEnabledAsync"))!);

        // One message, three handlers: the token handler stores it and answers, the background watcher
        // stops the service of the member, the biometrics watcher turns biometrics off a second later.
        var from = device.Lines.Count;
        Assert.Null(await device.RequestAsync("token.setAsync", new { token = "" }));
        Assert.EndsWith("User / Member: 0 / 0", (string?)await device.RequestAsync("logger.getHeadersAsync"));
        await device.WaitAsync("^service: MetricsComponent stopped$", from);
        for (var i = 0; (bool)(await device.RequestAsync("biometrics.isEnabledAsync"))!; i++)
        {
            Assert.True(i < 50, "biometrics still on after 10 s");
            await Task.Delay(200);
        }
    }

    [Fact]
    public async Task FirstClaimAnswersAfterEveryHandlerRan()
    {
        var calls = new List<string>();
        var dispatcher = new WebViewEventDispatcher(
        [
            new Handler("a", null, calls),
            new Handler("b", Task.FromResult<object?>("from b"), calls),
            new Handler("c", Task.FromResult<object?>("from c"), calls),
            new Handler("d", null, calls),
        ]);
        Assert.Equal("from b", await dispatcher.DispatchAsync(new WebViewEvent { Name = "x.yAsync" }));
        Assert.Equal(["a", "b", "c", "d"], calls);
    }

    private sealed class Handler(string name, Task<object?>? answer, List<string> calls) : IEventHandler
    {
        public Task<object> EventAsync(string eventName, JsonNode node)
        {
            calls.Add(name);
            return answer!;
        }
    }
}
