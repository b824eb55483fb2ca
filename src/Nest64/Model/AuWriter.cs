namespace Flux
{
    /// <summary>Writes a document's saved form into memory (for undo snapshots): a nest job as its .fxjob text, a
    /// layout package as its parts and layout</summary>
    public class AuWriter
    {
        public AuWriter(object doc) => mDoc = doc;

        public ByteStm Save()
        {
            var stm = new ByteStm();
            using (var w = new StreamWriter(stm, leaveOpen: true))
                switch (mDoc)
                {   case NestJob job: job.Write(w); break;
                    case LayPackage pack: pack.Write(w); break;
                    default: throw new ArgumentException($"{mDoc?.GetType().Name} cannot be saved");
                }
            return stm;
        }

        readonly object mDoc;
    }
}
