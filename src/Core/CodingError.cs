namespace Flux;

/// <summary>Texts of the numbered coding errors (checks that should never fail), as <see cref="Except.CodingError"/> reports them.</summary>
public static class CodingError
{
    /// <summary>The message of coding error <paramref name="id"/>.</summary>
    public static string GetMessage(int id) => $"Coding error {id}";
}
