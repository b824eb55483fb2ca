namespace Flux;

/// <summary>Thrown by a switch that meets a value it has no case for.</summary>
public class BadCaseException : Exception
{
    public BadCaseException(object value) : base($"Unhandled case: {value ?? "null"}") => Value = value;

    /// <summary>The value no case handled</summary>
    public object Value { get; }
}
