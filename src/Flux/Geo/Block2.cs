namespace Flux
{
    /// <summary>A named group of entities drawn by inserts (E2Insert), with the base point they are placed by.</summary>
    [Serializable]
    public class Block2
    {
        public Block2(string name) => Name = name;

        public string Name { get; set; }
        public Point2 BasePt { get; set; }
        public List<Entity2> Entities { get; } = [];

        public override string ToString() => Name;
    }
}
