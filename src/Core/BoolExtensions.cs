namespace Flux;

/// <summary>Helpers on bool fields.</summary>
public static class BoolExtensions
{
    /// <summary>Sets the field to value; true if that changed it.</summary>
    public static bool Set(this ref bool field, bool value)
    {
        if (field == value) return false;
        field = value;
        return true;
    }
}
