using Robotico.Result;

namespace MishimaWf.Activities;

/// <summary>
/// Runs a single unit of side-effect work. The contract is deliberately small so that
/// activities can be tested in isolation and swapped out for different transports.
/// </summary>
public interface IActivity<TIn, TOut>
{
    /// <summary>
    /// Executes the activity and returns a typed result.
    /// </summary>
    Task<Result<TOut>> ExecuteAsync(TIn input, CancellationToken cancellationToken = default);
}
