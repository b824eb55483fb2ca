namespace Flux
{
    /// <summary>A program or file made for a machine (NC code...): its kind, file, text and how making it went.
    /// Hub.Edit opens it in the text editor.</summary>
    public class ProgOutput
    {
        public enum EKind { None, Code, BNCCode, MeltefenOutput, VelratixNORRANIAExe, VelratixReadmeEmail, RuleBendsCAMFile, WASPExport }
        public enum EStatus { None, Success, Failure, Cancelled }

        public ProgOutput(EKind kind, string outputFile)
        {
            Kind = kind;
            OutputFile = outputFile;
        }

        public EKind Kind { get; }
        public string OutputFile { get; }
        public EStatus Status { get; set; }
        /// <summary>The text written (for programs)</summary>
        public string Text { get; set; }
        /// <summary>Why it failed</summary>
        public string Message { get; set; }
        /// <summary>The template of a report output</summary>
        public string TemplateFile { get; set; }
        /// <summary>The part it was made for</summary>
        public Part Part { get; set; }

        /// <summary>The report of the part beside its program file, when the machine's settings name a report template
        /// (else null); the console offers it as a link that opens it (Hub.Edit: the report designer)</summary>
        public static ProgOutput ReportOf(CutMachine machine, string programFile, Part part)
        {
            if (machine?.Settings.CutRepTemplate is not { Length: > 0 } t) return null;
            var rep = new ProgOutput(EKind.WASPExport, Path.ChangeExtension(programFile, ".pdf")) { TemplateFile = t, Part = part };
            FX.Out(EOut.Code, "*{0}*", rep.OutputFile, (Action)(() => Hub.Edit(rep)));
            return rep;
        }

        public override string ToString() => $"{Kind}: {OutputFile} ({Status})";
    }
}
