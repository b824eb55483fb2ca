using System.Text;

namespace Flux
{
    /// <summary>The NC post-processor of a Trumpf laser: the plain program of CutNC, stored under a program number
    /// made from the job's name (the control keeps programs by number).</summary>
    public static class TrumpfLaserCodeGenerator
    {
        /// <summary>Longest program number</summary>
        public const int MaxProgramNoLength = 8;

        /// <summary>The program number of a job: the letters and digits of its name, upper case, at most
        /// MaxProgramNoLength of them ("0" for a name without any)</summary>
        public static string ToProgramNo(string jobName)
        {
            var sb = new StringBuilder();
            foreach (var c in jobName ?? "")
                if (char.IsAsciiLetterOrDigit(c) && sb.Length < MaxProgramNoLength)
                    sb.Append(char.ToUpperInvariant(c));
            return sb.Length == 0 ? "0" : sb.ToString();
        }

        /// <summary>The program of the sequence, headed by its program number</summary>
        public static string Write(IStepCollection.CutSeqManager seq, string jobName)
            => $"( PROGRAM {ToProgramNo(jobName)} )\n" + CutNC.Write(seq, jobName);
    }
}
