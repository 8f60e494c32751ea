// Stand-in for the package Robotico.Resilience.
using Robotico.Result.Errors;

namespace Robotico.Resilience;

/// <summary>
/// How often, and how, a failed operation is tried again.
/// </summary>
public sealed class RetryPolicy
{
    private RetryPolicy(int maxAttempts) => MaxAttempts = maxAttempts;

    public int MaxAttempts { get; }

    /// <summary>
    /// Called with the failed attempt's number and its error before the next attempt.
    /// </summary>
    public Action<int, SimpleError>? OnRetry { get; set; }

    public TimeSpan? DelayBetweenAttempts { get; set; }

    public static RetryPolicy Create(int maxAttempts) => new(maxAttempts);
}
