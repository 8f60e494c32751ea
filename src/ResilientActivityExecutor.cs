/*
 * Retries a named activity on the LocalActivityHost only while it fails with error code
 * MWF_STORE_SLOW. Success, any other error, or running out of attempts returns the latest result
 * as it is. Without a supplied policy, three attempts are allowed in total.
 */
using Robotico.Resilience;
using Robotico.Result;
using Robotico.Result.Errors;

namespace MishimaWf.Activities;

/// <summary>
/// Wraps a local activity with bounded retry to show how Robotico.Resilience fits
/// inside a worker without leaking workflow concerns into the activity body.
/// </summary>
public sealed class ResilientActivityExecutor
{
    private readonly LocalActivityHost _inner;
    private readonly RetryPolicy _policy;

    public ResilientActivityExecutor(LocalActivityHost inner, RetryPolicy? policy = null)
    {
        ArgumentNullException.ThrowIfNull(inner);
        _inner = inner;
        _policy = policy ?? RetryPolicy.Create(maxAttempts: 3);
    }

    public async Task<Result<string>> ExecuteAsync(string activityName, string inputJson, CancellationToken cancellationToken = default)
    {
        var result = await _inner.ExecuteAsync(activityName, inputJson, cancellationToken).ConfigureAwait(false);
        // The first call counts as attempt 1, so with MaxAttempts 3 the host runs at most three
        // times: attempts 1 and 2 may retry, and attempt 3 returns.
        int attempt = 1;

        while (attempt <= _policy.MaxAttempts)
        {
            if (result.IsSuccess())
            {
                return result;
            }

            if (!result.IsError(out var error) || error!.Code != "MWF_STORE_SLOW" || attempt >= _policy.MaxAttempts)
            {
                return result;
            }

            // OnRetry receives the number of the attempt that just failed. The optional delay
            // throws if the token is cancelled.
            _policy.OnRetry?.Invoke(attempt, error);
            if (_policy.DelayBetweenAttempts is { } delay)
            {
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            }

            result = await _inner.ExecuteAsync(activityName, inputJson, cancellationToken).ConfigureAwait(false);
            attempt++;
        }

        return result;
    }
}
