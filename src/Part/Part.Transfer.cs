namespace Flux
{
    /// <summary>The part's transfer through a cell.</summary>
    public partial class Part
    {
        /// <summary>The transfer technology, in the first known cell (or a new one); made when first asked</summary>
        public TransferTech TransferTech => mTransferTech ??= new TransferTech(this, TransferCell.All.FirstOrDefault() ?? new TransferCell("Cell"));

        TransferTech mTransferTech;
    }
}
