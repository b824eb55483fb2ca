namespace Flux
{
    public partial class FluxSettings
    {
        /// <summary>Press-brake bending (tree path ".Bend")</summary>
        public BendTechSettings Bend => new(Site);
    }
}
