// Stand-in for Robotico.Result.Errors, part of the package Robotico.Result.
namespace Robotico.Result.Errors;

/// <summary>
/// How grave an error is.
/// </summary>
public enum ErrorSeverity
{
    Error,
}

/// <summary>
/// An error with a message and a code that callers can match on.
/// </summary>
public sealed record SimpleError(string Message, string Code, ErrorSeverity Severity);
