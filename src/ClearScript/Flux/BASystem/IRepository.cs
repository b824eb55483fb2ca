namespace Flux
{
    /// <summary>A document repository (a PDM system) that parts and layouts are checked out of and back into;
    /// <see cref="BHub.Repo"/> is null when the program works on plain files.</summary>
    public interface IRepository
    {
        /// <summary>Checks <paramref name="file"/> back in, saving <paramref name="doc"/> if given: 0 done, 1 the file
        /// is not the repository's, 2 the user cancelled (the document stays open).</summary>
        int Checkin(string file, object doc = null);

        /// <summary>True if <paramref name="file"/> belongs to the repository.</summary>
        bool IsFile(string file);

        /// <summary>The files a query names ("PartsToInsert?LYT=file"...).</summary>
        IEnumerable<string> EnumFiles(string query);

        /// <summary>Runs a repository command on <paramref name="arg"/>: a count and the command's result.</summary>
        (int Count, object Ctx) Do(string verb, object arg);
    }
}
