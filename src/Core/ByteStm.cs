namespace Flux
{
    /// <summary>A stream over bytes in memory, its whole content as Data</summary>
    public class ByteStm : MemoryStream
    {
        public ByteStm() { }
        public ByteStm(byte[] data) : base(data, false) { }

        public byte[] Data => ToArray();
    }
}
