/*
 * Checks a local activity host and a retrying executor over it, mostly with handlers that count
 * their calls. xUnit makes a new instance for each test, so _calls starts at zero every time.
 */
using System.Text.Json;
using Robotico.Resilience;
using Robotico.Result;
using Robotico.Result.Errors;
using Xunit;

namespace MishimaWf.Activities.Tests;

public sealed class ActivityTests
{
    /// <summary>
    /// Shared by every host built in one test, so counts add up across executors.
    /// </summary>
    private int _calls;

    private static Task<Result<string>> Fail(string code) =>
        Task.FromResult(Result.Error<string>(new SimpleError("failed", code, ErrorSeverity.Error)));

    /// <summary>
    /// Gives the error code, or null on success, so assertions compare codes directly.
    /// </summary>
    private static string? Code(Result<string> result) => result.IsError(out var error) ? error!.Code : null;

    /// <summary>
    /// The "work" handler counts each call, succeeds with "done" when code is null, and otherwise
    /// fails with that code.
    /// </summary>
    private LocalActivityHost Counting(string? code)
    {
        var host = new LocalActivityHost();
        host.Register("work", (_, _) =>
        {
            _calls++;
            return code is null ? Task.FromResult(Result.Success("done")) : Fail(code);
        });
        return host;
    }

    [Fact]
    public async Task RawHandlerRunsAndTheLastRegistrationWins()
    {
        var host = new LocalActivityHost();
        host.Register("echo", (_, _) => Task.FromResult(Result.Success("first")));
        host.Register("echo", (json, _) => Task.FromResult(Result.Success(json)));

        // The second registration replaced the first, and the raw handler got the JSON text
        // unchanged.
        Assert.Equal("{\"a\":1}", (await host.ExecuteAsync("echo", "{\"a\":1}")).GetValue());
    }

    [Fact]
    public async Task UnknownOrDifferentlyCasedNameIsNotFoundError()
    {
        var host = Counting(null);

        // "Work" differs from "work" only in case and is still not found.
        Assert.Equal("MWF_ACTIVITY_NOT_FOUND", Code(await host.ExecuteAsync("Work", "{}")));
    }

    [Fact]
    public async Task TypedActivityReadsJsonAndReturnsItsValueOrErrorAsJson()
    {
        var host = new LocalActivityHost();
        host.Register("shout", new Shout());

        // The typed activity reads "hi" from JSON and writes "HI" back as JSON, so the quotes
        // remain.
        Assert.Equal("\"HI\"", (await host.ExecuteAsync("shout", "\"hi\"")).GetValue());
        Assert.Equal("E_EMPTY", Code(await host.ExecuteAsync("shout", "\"\"")));
    }

    [Theory]
    [InlineData("null")]
    [InlineData("\"unclosed")]
    public async Task TypedActivityThrowsOnNullOrMalformedInput(string json)
    {
        var host = new LocalActivityHost();
        host.Register("shout", new Shout());

        // Both inputs throw rather than returning an error result.
        await Assert.ThrowsAnyAsync<JsonException>(() => host.ExecuteAsync("shout", json));
    }

    [Fact]
    public async Task StoreSlowIsRetriedUpToMaxAttempts()
    {
        var host = Counting("MWF_STORE_SLOW");
        Assert.Equal("MWF_STORE_SLOW", Code(await new ResilientActivityExecutor(host).ExecuteAsync("work", "{}")));
        // The default executor makes three attempts.
        Assert.Equal(3, _calls);

        var retried = new List<int>();
        var policy = RetryPolicy.Create(maxAttempts: 4);
        policy.OnRetry = (attempt, _) => retried.Add(attempt);
        await new ResilientActivityExecutor(host, policy).ExecuteAsync("work", "{}");
        // OnRetry is not called after the fourth and last attempt.
        Assert.Equal([1, 2, 3], retried);
    }

    [Theory]
    [InlineData("MWF_OTHER")]
    [InlineData(null)]
    public async Task OtherErrorsAndSuccessReturnAtOnce(string? code)
    {
        var result = await new ResilientActivityExecutor(Counting(code)).ExecuteAsync("work", "{}");

        Assert.Equal(code, Code(result));
        // Neither a different error code nor success is retried.
        Assert.Equal(1, _calls);
    }

    [Fact]
    public async Task CancellingDuringTheDelayThrows()
    {
        var policy = RetryPolicy.Create(maxAttempts: 3);
        policy.DelayBetweenAttempts = TimeSpan.FromMinutes(1);
        using var cancellation = new CancellationTokenSource(TimeSpan.FromMilliseconds(100));
        var executor = new ResilientActivityExecutor(Counting("MWF_STORE_SLOW"), policy);

        // The 100 ms cancellation ends the one-minute wait after the first failure, before any
        // retry.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => executor.ExecuteAsync("work", "{}", cancellation.Token));
        Assert.Equal(1, _calls);
    }

    private sealed class Shout : IActivity<string, string>
    {
        public Task<Result<string>> ExecuteAsync(string input, CancellationToken cancellationToken = default) =>
            input.Length == 0 ? Fail("E_EMPTY") : Task.FromResult(Result.Success(input.ToUpperInvariant()));
    }
}
