namespace Flux
{
    /// <summary>Reads back what AuWriter wrote: a NestJob or a LayPackage (null if the data is neither)</summary>
    public class AuReader
    {
        public AuReader(Stream stm) => mStm = stm;

        public object Load()
        {
            using var r = new StreamReader(mStm);
            var head = r.ReadLine();
            if (head == LayPackage.Header)
                return LayPackage.Read(r);
            if (head?.StartsWith("FXJOB") == true)
                return NestJob.Read(new StringReader(head + "\n" + r.ReadToEnd()));
            return null;
        }

        readonly Stream mStm;
    }
}
