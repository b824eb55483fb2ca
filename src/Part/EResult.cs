namespace Flux
{
    /// <summary>How an operation on a document (a view switch...) ended.</summary>
    public enum EResult { OK, Ok = OK, Cancel, Failed }

    public static class EResultExtensions
    {
        /// <summary>Did the operation not end well (cancelled or failed)?</summary>
        public static bool IsBad(this EResult r) => r != EResult.OK;
    }
}
