namespace Flux
{
    /// <summary>Lets the owner of a settings dialog hide, disable, rename or limit its settings.
    /// Every member has a neutral default, so an owner writes only those it needs.</summary>
    public interface ISheafEditFilter
    {
        /// <summary>State of the setting at the given tree path (".Cut.Laser" ...).</summary>
        Sheaf.EState GetState(SH sh, string path) => GetState(sh);

        /// <summary>State of the setting wherever it stands.</summary>
        Sheaf.EState GetState(SH sh) => Sheaf.EState.Normal;

        /// <summary>False hides the settings group at the given tree path.</summary>
        bool IsSubtreeValid(string path) => true;

        /// <summary>The values a choice may take, or null for all the values of its type.</summary>
        List<object> GetValues(SH sh) => null;

        /// <summary>The label of the setting, or null for its usual label.</summary>
        string GetName(SH sh) => null;

        /// <summary>Narrows the range of a number setting; true if it did.</summary>
        bool GetRange(SH sh, ref double min, ref double max) => false;
    }
}
