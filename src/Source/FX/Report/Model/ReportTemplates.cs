namespace Flux.Resources;

/// <summary>The report templates the program ships (under the data folder's wad/reports)</summary>
public static class ReportTemplates
{
    /// <summary>The plainest report of a part: title, name, material and thickness, page number</summary>
    public const string Part = "wad:reports/part.frep";
}
