
/*
 * Property panel and on-screen marker for a single corner of a pline cut. `mCSD` holds this
 * corner's override from the cut, if there is one. `AutoCompute` is true exactly when no override
 * exists, and the editable values are written only into that override. `GetUI` picks the bevel or
 * the normal treatment list depending on whether the corner sits on a chamfered section, then adds
 * a radius or dwell box to match the treatment. The selection helpers build `CornerInstance` sets
 * of corners with an equal turn angle, either on the same entity or across the whole part.
 */
namespace Flux
{
    /// <summary>
    /// This class manages the UI of corner instances.
    /// </summary>
    [Glob(draw: true)]
    class CornerInstanceGlob : Glob
    {
        readonly CornerInstance mCornerInstance;
        /// <summary>
        /// The cut's override for this node, or null when the corner is auto-computed.
        /// </summary>
        CornerTreatmentOverride mCSD;

        public CornerInstanceGlob(CornerInstance ci)
            : base(ci)
        {
            mCornerInstance = ci;
            // If CornerOverrules is null or holds no entry for the node, mCSD stays null.
            mCornerInstance.Cut.CornerOverrules?.TryGetValue(mCornerInstance.CD.Node, out mCSD);
        }

        public override void GetUI(List<GElement> set)
        {
            set.Add(new GHeader(EGTag.LaserCorner));

            // Read once, so every control built in this pass shares the same disabled state.
            bool autoCompute = AutoCompute;
            set.Add(new GCheckBox(EGTag.AutoCompute, this, nameof(AutoCompute)));

            // if this pline has a chamfer, then we need to use the bevel corner treatments
            var cut = mCornerInstance.Cut;
            // Samples the bevel change angle just before and just after the node, wrapping around
            // the contour. Example: node 0 with 4 segments samples 3.999999 and 0.000001. Without
            // change points it falls back to the cut's HasBevel.
            bool LiesOnAChamferedSection() // localfunc
            {
                if (cut.HasBevelChangePts)
                {
                    var node = mCornerInstance.CD.Node;
                    int count = mCornerInstance.Cut.EntityPline.Pline.Count;
                    return !cut.GetBevelChangeAngleAt((node - 0.000001 + count) % count).IsZero()
                        || !cut.GetBevelChangeAngleAt((node + 0.000001) % count).IsZero();
                }

                return ((LaserPathCut)cut).HasBevel;
            }

            if (LiesOnAChamferedSection())
            {
                set.Add(new GChoices(EGTag.CornerTreatment, this, nameof(BevelCornerTreatment), nameof(BevelCornerTreatments)) { Disabled = autoCompute });
            }
            else
            {
                set.Add(new GChoices(EGTag.CornerTreatment, this, nameof(CornerTreatment), nameof(CornerTreatments)) { Disabled = autoCompute });
            }

            // Add corner radius or dwell time if a corner treatment
            // using one of them is active
            switch ((ECornerTreatment)(short)CornerTreatment)
            {
                case ECornerTreatment.OvershootNoCorrection:
                case ECornerTreatment.OvershootDwell:
                case ECornerTreatment.TightRadiusOvershootNoCorrection:
                case ECornerTreatment.TightRadiusOvershootDwell:
                    set.Add(new GTextBox(EGTag.CornerRadius, this, nameof(CornerRadius), 0.0, 99.0, 0.25) { Disabled = autoCompute });
                    break;
                case ECornerTreatment.DutyCycle:
                case ECornerTreatment.TightRadiusDutyCycle:
                    set.Add(new GTextBox(EGTag.CornerDwell, this, nameof(CornerDwell), 0.0, 99.0, 0.5) { Disabled = autoCompute });
                    break;
            }

            set.Add(new GSelection(EGTag.SelectSimilarCorners, SelectSimilar));
            set.Add(new GSelection(EGTag.SelectAllCorners, SelectAll));
            set.Add(new GSelection(EGTag.SelectSimilarCornersPart, SelectSimilarPart));
        }

        public override void GetTips(List<GElement> set)
        {
            set.Add(new GHeader(EGTag.LaserCorner));

            // Tips show the treatment stored in the corner data rather than any pending override
            // value.
            var treatment = mCornerInstance.CD.Treatment;
            set.Add(new GInfo(EGTag.CornerTreatment, treatment));

            switch (treatment)
            {
                case ECornerTreatment.OvershootNoCorrection:
                case ECornerTreatment.OvershootDwell:
                    set.Add(new GInfo(EGTag.CornerRadius, CornerRadius));
                    break;
                case ECornerTreatment.DutyCycle:
                case ECornerTreatment.TightRadiusDutyCycle:
                    set.Add(new GInfo(EGTag.CornerDwell, CornerDwell));
                    break;
            }
        }

        protected override void OnAttach()
        {
            base.OnAttach();
        }

        public override void OnDraw()
        {
            Lux.Layer = ELayer.Feedback;
            Lux.Color = Color32.Blue;
            Pline cutPline = mCornerInstance.Cut.EntityPline.Pline;
            // The node is moved onto the sheet when a placement exists.
            Point2 pt = cutPline.GetNode(mCornerInstance.CD.Node) * ((mCornerInstance.TechPcmt == null) ? Matrix2.Identity : mCornerInstance.TechPcmt.Xfm);
            Lux.DrawPointMarker(pt, 12F, 9999F, EPointMarker2D.Triangle);
        }

        [BoolSW(tag: EGTag.AutoComputeOn)]
        public bool AutoCompute
        {
            // Turning auto-compute on removes the override and refreshes the instance. Turning it
            // off seeds a new override from the current corner data and the cut settings.
            get => mCSD == null;
            set
            {
                if (value != AutoCompute)
                {
                    if (value)
                    {
                        mCornerInstance.Cut.RemoveCornerOverride(mCornerInstance.CD.Node);
                        mCornerInstance.Refresh();
                        mCSD = null;
                    }
                    else
                    {
                        mCSD = new CornerTreatmentOverride(mCornerInstance.CD, mCornerInstance.Cut.Settings);
                        mCornerInstance.Cut.AddCornerData(mCSD);
                    }
                    // The refresh rebuilds the panel so the choice lists and the disabled states
                    // match.
                    Glob.Refresh(); // refetch Corner Treatment list
                }
            }
        }

        [Length(99F)]
        public float CornerDwell
        {
            get
            {
                if (mCSD != null)
                {
                    return mCSD.DwellTime;
                }

                // Without an override, both dwell and radius read the shared CD.Param, and writes
                // are ignored.
                return mCornerInstance.CD.Param;
            }
            set
            {
                // Tolerant compare that skips writing an unchanged value.
                if (!MiscExtensions1.EQ(value,CornerDwell) && mCSD != null)
                {
                    mCSD.DwellTime = value;
                }
            }
        }

        [Length(99F)]
        public float CornerRadius
        {
            get
            {
                if (mCSD != null)
                {
                    return mCSD.Radius;
                }

                return mCornerInstance.CD.Param;
            }
            set
            {
                if (!MiscExtensions1.EQ(value,CornerRadius) && mCSD != null)
                {
                    mCSD.Radius = value;
                }
            }
        }

        [Choice]
        public int CornerTreatment
        {
            get
            {
                if (mCSD == null)
                {
                    return (int)mCornerInstance.CD.Treatment;
                }

                return (int)mCSD.Treatment;
            }
            set
            {
                // Writes only into an override; the refresh rebuilds the panel so the radius or
                // dwell box matches the new treatment.
                if (value != CornerTreatment)
                {
                    if (mCSD != null)
                    {
                        mCSD.Treatment = (ECornerTreatment)(short)value;
                    }
                    Glob.Refresh();
                }
            }
        }

        [StringsOf(typeof(ECornerTreatment))]
        public string[] CornerTreatments
        {
            // Only the first seven enumerators are offered, and each choice index equals its enum
            // value.
            get => FX.GetEnumNames(typeof(ECornerTreatment))[..7];
                                                                //ESSENTIAL: GetEnumNames() must return the enumerators in their numeric order 0, 1, .., count-1
        }

        [Choice]
        public int BevelCornerTreatment
        {
            get
            {
                // Maps the effective treatment to a bevel list index; any treatment not listed,
                // including BevelStandard, reads as Standard.
                var treatment = mCSD?.Treatment ?? mCornerInstance.CD.Treatment;
                int iBevelTreatment;
                switch (treatment)
                {
                    case ECornerTreatment.Standard:
                        iBevelTreatment = (int)EBevelCornerTreatment.Standard;
                        break;
                    case ECornerTreatment.OvershootNoCorrection:
                        iBevelTreatment = (int)EBevelCornerTreatment.Overshoot;
                        break;
                    case ECornerTreatment.OvershootDwell:
                        iBevelTreatment = (int)EBevelCornerTreatment.Dwell;
                        break;
                    case ECornerTreatment.TightRadiusOvershootNoCorrection:
                        iBevelTreatment = (int)EBevelCornerTreatment.TightRadiusOvershoot;
                        break;
                    case ECornerTreatment.TightRadiusOvershootDwell:
                        iBevelTreatment = (int)EBevelCornerTreatment.TightRadiusDwell;
                        break;
                    default:
                        iBevelTreatment = (int)EBevelCornerTreatment.Standard;
                        break;
                };

                return iBevelTreatment;
            }
            set
            {
                // Reverse mapping: Standard becomes BevelStandard, which the getter reads back as
                // Standard, so the round trip holds.
                if (value != BevelCornerTreatment)
                {
                    ECornerTreatment cornerTreatment;
                    switch (value)
                    {
                        case (int)EBevelCornerTreatment.Standard:
                            cornerTreatment = ECornerTreatment.BevelStandard;
                            break;
                        case (int)EBevelCornerTreatment.Overshoot:
                            cornerTreatment = ECornerTreatment.OvershootNoCorrection;
                            break;
                        case (int)EBevelCornerTreatment.Dwell:
                            cornerTreatment = ECornerTreatment.OvershootDwell;
                            break;
                        case (int)EBevelCornerTreatment.TightRadiusOvershoot:
                            cornerTreatment = ECornerTreatment.TightRadiusOvershootNoCorrection;
                            break;
                        case (int)EBevelCornerTreatment.TightRadiusDwell:
                            cornerTreatment = ECornerTreatment.TightRadiusOvershootDwell;
                            break;
                        default:
                            cornerTreatment = ECornerTreatment.BevelStandard;
                            break;
                    }
                    if (mCSD != null)
                    {
                        mCSD.Treatment = cornerTreatment;
                    }
                    Glob.Refresh(); // refetch Corner Treatment list
                }
            }
        }

        [StringsOf(typeof(EBevelCornerTreatment))]
        public string[] BevelCornerTreatments
        {
            get => FX.GetEnumNames(typeof(EBevelCornerTreatment));
        }

        #region local funcs

        /// <summary>
        /// Selects every corner of every PlineCut on the same entity, keeping the placement.
        /// </summary>
        void SelectAll()
        {
            BHub.Selection = mCornerInstance.Tech.GetAllStepsOf(mCornerInstance.Cut.Entity)
                                .OfType<PlineCut>()
                                .SelectMany(pc => pc.Corners
                                           .Select(a => new CornerInstance(a, pc, mCornerInstance.Tech) { TechPcmt = mCornerInstance.TechPcmt }));
        }

        void SelectSimilar()
        {
            var pline = mCornerInstance.Cut.EntityPline.Pline;
            // The reference turn angle; a corner matches when its turn angle is equal within EQAbs
            // tolerance.
            var ad = pline.GetTurnAngle(mCornerInstance.CD.Node);
            var list = new List<CornerInstance>();
            foreach (PlineCut pc in mCornerInstance.Tech.GetAllStepsOf(mCornerInstance.Cut.Entity).OfType<PlineCut>())
            {
                foreach (var a in pc.Corners)
                {
                    if (MiscExtensions1.EQAbs(pline.GetTurnAngle(a.Node), ad))
                    {
                        list.Add(new CornerInstance(a, pc, mCornerInstance.Tech) { TechPcmt = mCornerInstance.TechPcmt });
                    }
                }
            }
            BHub.Selection = list;
        }

        /// <summary>
        /// Same test across every step of the part, using each cut's own contour for its angles.
        /// </summary>
        void SelectSimilarPart()
        {
            var ad = mCornerInstance.Cut.EntityPline.Pline.GetTurnAngle(mCornerInstance.CD.Node);
            var list = new List<CornerInstance>();
            foreach (PlineCut pc in mCornerInstance.Tech.AllSteps.OfType<PlineCut>())
            {
                var pline = pc.EntityPline.Pline;
                foreach (var a in pc.Corners)
                {
                    if ((pline.GetTurnAngle(a.Node)).EQAbs(ad))
                    {
                        list.Add(new CornerInstance(a, pc, mCornerInstance.Tech) { TechPcmt = mCornerInstance.TechPcmt });
                    }
                }
            }
            BHub.Selection = list;
        }

        #endregion local funcs
    }
}
