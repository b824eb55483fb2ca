namespace Flux
{
    /// <summary>The part's 3D laser trimming: its trim job (components of the surface model) and technology.</summary>
    public partial class Part
    {
        /// <summary>The components of the surface model to trim (made when first asked; none without a surface model)</summary>
        public TrimJob TrimJob => SurfaceModel == null ? null : mTrimJob ??= new TrimJob(this);

        /// <summary>The trimming technology (made when first asked; none without a surface model)</summary>
        public TrimTech TrimTech => SurfaceModel == null ? null : mTrimTech ??= new TrimTech(this);

        TrimJob mTrimJob;
        TrimTech mTrimTech;
    }
}
