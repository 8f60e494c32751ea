// Stand-in for the package Robotico.Result: a result holds its value or its error.
using Robotico.Result.Errors;

namespace Robotico.Result;

/// <summary>
/// The value of a successful operation, or the error of a failed one.
/// </summary>
public sealed class Result<T>
{
    private readonly T? _value;
    private readonly SimpleError? _error;

    internal Result(T? value, SimpleError? error)
    {
        _value = value;
        _error = error;
    }

    public bool IsSuccess() => _error is null;

    public bool IsError(out SimpleError? error)
    {
        error = _error;
        return error is not null;
    }

    public T GetValue() => _error is null ? _value! : throw new InvalidOperationException(_error.Message);
}

/// <summary>
/// Creates results.
/// </summary>
public static class Result
{
    public static Result<T> Success<T>(T value) => new(value, null);

    public static Result<T> Error<T>(SimpleError error)
    {
        ArgumentNullException.ThrowIfNull(error);
        return new(default, error);
    }
}
