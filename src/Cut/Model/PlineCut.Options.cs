namespace Flux
{
    public partial class PlineCut
    {
        /// <summary>Which side of the contour the beam is offset to (half the kerf): Auto puts it on the scrap side</summary>
        public enum EBeamOffset { Auto, Left, Right, None }

        /// <summary>The beam offset of this cut (a step setting, inherited from the configuration)</summary>
        public EBeamOffset BeamOffset
        {
            get => new Sheaf(this).Get<EBeamOffset>(SH.BeamOffset);
            set { new Sheaf(this).Set(SH.BeamOffset, value); Dirty(); }
        }

        /// <summary>The acceleration level the machine uses on this contour</summary>
        public Sheaf.ELevel Acceleration
        {
            get => new Sheaf(this).Get<Sheaf.ELevel>(SH.Acceleration);
            set => new Sheaf(this).Set(SH.Acceleration, value);
        }

        /// <summary>The dynamics (jerk) level the machine uses on this contour</summary>
        public Sheaf.ELevel Dynamics
        {
            get => new Sheaf(this).Get<Sheaf.ELevel>(SH.Dynamics);
            set => new Sheaf(this).Set(SH.Dynamics, value);
        }

        /// <summary>Approach with a dimple (a short pierce mark on the contour) where the lead-in cannot fit</summary>
        public bool TryDimpleApp
        {
            get => new Sheaf(this).GetB(SH.TryDimpleApp);
            set => new Sheaf(this).Set(SH.TryDimpleApp, value);
        }

        /// <summary>Is the slug of this hole cut out in pie pieces (a scrap cut breaks it up)?</summary>
        public bool PieSlugout => Scrap != null;
    }
}
