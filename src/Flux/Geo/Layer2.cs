namespace Flux
{
    /// <summary>A layer of a 2D drawing: name, colour, line type, what it is used for, visibility.</summary>
    [Serializable]
    public class Layer2
    {
        /// <summary>What the entities on a layer are for (flags: a layer may serve several uses).</summary>
        [Flags]
        public enum EUse
        {
            Normal = 0, Cut = 1, Entities = 2, Construction = 4, Current = 8, Ignore = 16,
            PAD = 32, Reference = 64, SolidHatch = 128, Temporary = 256,
        }

        public Layer2() { }

        public Layer2(string name, Color32 color, ELType lineType = ELType.Normal, EUse use = EUse.Normal)
            => (Name, Color, LineType, Use) = (name, color, lineType, use);

        public string Name { get; set; }
        public Color32 Color { get; set; }
        public ELType LineType { get; set; }
        public EUse Use { get; set; }
        public bool Visible { get; set; } = true;

        /// <summary>True if entities on this layer belong to the part's geometry (count for its bound).</summary>
        public bool IsGeometry => Visible && (Use & (EUse.Construction | EUse.Ignore | EUse.Temporary | EUse.Reference)) == 0;

        public override string ToString() => Name;
    }
}
