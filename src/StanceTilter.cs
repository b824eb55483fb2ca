/*
 * Defines tilters that return a stance path tilted at one lie. The base class holds the contour
 * and three flags saying which tilt modes a tilter supports. Each tilt call starts again from the
 * original path, so only the latest tilt is kept. SPath returns that result, or the original path
 * if no tilt has been applied.
 */
namespace Flux
{
    internal abstract partial class StanceTilterBase
    {
        public abstract StancePath SPath { get; }

        public StanceTilterBase(TrimContourCAM contour, bool supportsTiltVector, bool supportsTiltAligned, bool supportsTiltLateral)
        {
            (Contour, SupportsTiltVector, SupportsTiltAligned, SupportsTiltLateral) = (contour, supportsTiltVector, supportsTiltAligned, supportsTiltLateral);
        }

        public TrimContourCAM Contour { get; }
        public bool SupportsTiltVector { get; }
        public bool SupportsTiltAligned { get; }
        public bool SupportsTiltLateral { get; }
    }

    internal class StancePathTilter : StanceTilterBase
    {
        private readonly StancePath mPath; 
        private StancePath mModifiedPath;

        public StancePathTilter(TrimContourCAM contour)
            : base(contour, false, true, true)
        {
            mPath = contour.CreateStancePath();
        }
        /// <summary>
        /// The first read before any tilt caches the original path as the modified one.
        /// </summary>
        public override StancePath SPath => mModifiedPath ?? (mModifiedPath = mPath);

        /// <summary>
        /// Builds the tilted stance at lie and lets TiltAdjusted fold it into a copy of the
        /// original path.
        /// </summary>
        public override void TiltAligned(double lie, double tilt)
        {
            Stance st = mPath.ComputeStanceAtLie(lie);
            Vector3 eTan = mPath.ComputeTangentAtLie(lie);

            // rotate the stance vector about the y direction of the stance frame
            Matrix3 xfmTilt = Matrix3.Rotation(st.Vector * eTan, tilt);

            // got our tilted stance, and the modified stance path
            mModifiedPath = mPath.TiltAdjusted(lie, st.Reoriented(st.Vector * xfmTilt));
        }

        public override void TiltLateral(double lie, double tilt)
        {
            Stance st = mPath.ComputeStanceAtLie(lie);
            Vector3 eTan = mPath.ComputeTangentAtLie(lie);

            // rotate the stance vector about the x direction of the stance frame
            Matrix3 xfmTilt = Matrix3.Rotation(eTan, tilt);

            // got our tilted stance, and the modified stance path
            mModifiedPath = mPath.TiltAdjusted(lie, st.Reoriented(st.Vector * xfmTilt));
        }
    }

    internal class CircPathTilter : StanceTilterBase
    {
        private readonly StancePath mOrigPath; 
        private StancePath mModifiedPath;

        public CircPathTilter(TrimContourCAM contour)
            : base(contour, false, false, true)
        {
            mOrigPath = contour.CreateStancePath();
        }
        public override StancePath SPath => mModifiedPath ?? (mModifiedPath = mOrigPath);

        public override void TiltLateral(double lie, double tilt)
        {
            CoordSystem frustumCs = Contour.FrustumDesc.GetCS(Contour.TrimPart.PlacementXfm*Contour.Tech.PartMountXfm);
            double rTA = Contour.FrustumDesc.Args[0];
            // A circular path is rebuilt in full from the original's sampled stances, using the
            // frustum frame in mounted-part coordinates and its first argument.
            var att = new CircAttitude(frustumCs, rTA, tilt, lie);
            mModifiedPath = att.QCreate(mOrigPath.GetSampledStances());
        }
    }
}
