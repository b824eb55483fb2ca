namespace Flux;

/// <summary>Marks a field or property of a report's data as offered to reports: the designer shows a button for it
/// and a table offers it as a column</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class RepAttribute : Attribute
{
    /// <summary>Offered under the member's own name</summary>
    public RepAttribute() { }

    /// <summary>Offered under a label: a text id (int) or the text itself</summary>
    public RepAttribute(object tag) => Tag = tag;

    /// <summary>The label: a text id or a string (XL() translates it); null for the member's name</summary>
    public object Tag { get; }

    /// <summary>A new table over the data takes this member as a column</summary>
    public bool AutoInclude { get; set; } = true;
}
