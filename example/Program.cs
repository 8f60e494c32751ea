/*
 * Registers one typed activity, runs it by name through a retrying executor, then asks for an
 * unregistered name, which comes back as an error result with a code rather than as an exception.
 */
using MishimaWf.Activities;
using Robotico.Result;

var host = new LocalActivityHost();
host.Register("greet", new Greeter());
var executor = new ResilientActivityExecutor(host);

// The input is a JSON string literal, so its quotes are part of the text.
var greeting = await executor.ExecuteAsync("greet", "\"Ada\"");
Console.WriteLine($"greet: {greeting.GetValue()}");

var missing = await executor.ExecuteAsync("missing", "{}");
if (missing.IsError(out var error))
{
    Console.WriteLine($"missing: {error!.Code}");
}

/// <summary>
/// Greets the name it is given.
/// </summary>
sealed class Greeter : IActivity<string, string>
{
    public Task<Result<string>> ExecuteAsync(string input, CancellationToken cancellationToken = default) =>
        Task.FromResult(Result.Success($"Hello, {input}!"));
}
