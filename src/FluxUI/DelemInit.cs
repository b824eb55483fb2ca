namespace Flux;

/// <summary>The shop-floor set-up on a Delem press-brake control: there the machines to choose from are the bend machines installed with it</summary>
public static class DelemInit
{
    /// <summary>The installed bend machines, by id</summary>
    public static IList<MCIndex> InstalledMachines => MCIndex.Installed.Where(a => a.Type == "Bend").OrderBy(a => a.Id).ToList();
}
