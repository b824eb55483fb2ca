namespace Flux
{
    public static class RepoExtensions
    {
        /// <summary>Does the file belong to the document repository (false when there is none)?</summary>
        public static bool IsRepoFile(this string file) => !string.IsNullOrEmpty(file) && BHub.Repo?.IsFile(file) == true;
    }
}
