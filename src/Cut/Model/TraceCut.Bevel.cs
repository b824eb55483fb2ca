namespace Flux
{
    public abstract partial class TraceCut
    {
        /// <summary>The chamfer of the cut (null: cut square)</summary>
        public BevelData BD { get; set; }
    }
}
