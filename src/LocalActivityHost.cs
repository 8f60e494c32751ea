/*
 * Keeps an in-process table that maps activity names to handlers working on JSON strings, and
 * dispatches each call by name. Typed activities are adapted to that string form: the input is
 * deserialized, the activity runs, and its value is serialized, while activity errors pass through
 * unchanged.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Robotico.Result;
using Robotico.Result.Errors;

namespace MishimaWf.Activities;

/// <summary>
/// Development host that executes registered activities in-process.
/// </summary>
public sealed class LocalActivityHost
{
    /// <summary>
    /// Names match exactly and case-sensitively, and the concurrent dictionary allows registration
    /// and lookup from different threads.
    /// </summary>
    private readonly ConcurrentDictionary<string, Func<string, CancellationToken, Task<Result<string>>>> _registry = new(StringComparer.Ordinal);

    /// <summary>
    /// Registers a handler. The handler takes the JSON input and returns the JSON output.
    /// </summary>
    public void Register(string activityName, Func<string, CancellationToken, Task<Result<string>>> handler)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(activityName);
        ArgumentNullException.ThrowIfNull(handler);
        // Assigning through the indexer replaces any handler already registered under the same
        // name instead of failing.
        _registry[activityName] = handler;
    }

    /// <summary>
    /// Registers a typed activity by wrapping it in a JSON envelope.
    /// </summary>
    public void Register<TIn, TOut>(string activityName, IActivity<TIn, TOut> activity)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(activityName);
        ArgumentNullException.ThrowIfNull(activity);

        _registry[activityName] = async (inputJson, cancellationToken) =>
        {
            // A JSON literal null deserializes to null and throws here rather than returning an
            // error Result, so callers get an exception.
            var input = JsonSerializer.Deserialize<TIn>(inputJson)
                ?? throw new JsonException($"Cannot deserialize input for {activityName}.");

            var result = await activity.ExecuteAsync(input, cancellationToken).ConfigureAwait(false);
            if (result.IsError(out var error))
            {
                return Result.Error<string>(error!);
            }

            var outputJson = JsonSerializer.Serialize(result.GetValue());
            return Result.Success(outputJson);
        };
    }

    public Task<Result<string>> ExecuteAsync(string activityName, string inputJson, CancellationToken cancellationToken = default)
    {
        if (!_registry.TryGetValue(activityName, out var handler))
        {
            // An unknown name becomes an error Result in an already completed task, not an
            // exception.
            return Task.FromResult(Result.Error<string>(
                new SimpleError(
                    $"Activity '{activityName}' is not registered.",
                    "MWF_ACTIVITY_NOT_FOUND",
                    ErrorSeverity.Error)));
        }

        return handler(inputJson, cancellationToken);
    }
}
