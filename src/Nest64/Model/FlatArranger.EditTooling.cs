namespace Flux
{
    public partial class FlatArranger
    {
        /// <summary>Tooling edited on several placements of the same technology at once</summary>
        public class EditTooling
        {
            public EditTooling(IEnumerable<Placement> pcmts, bool active)
            {
                Pcmts = pcmts.ToArray();
                Active = active;
            }

            public Placement[] Pcmts { get; }
            public bool Active { get; set; }
        }
    }
}
