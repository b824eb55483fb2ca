/*
 * Exposes laser-process, corner-dwell and wire-joint settings of a LaserDBPage as typed
 * properties. No property has a field of its own. Each getter reads the value under one SH key
 * through the base Sheaf's GetB, GetF or Get<T>, and each setter writes it back with Set under the
 * same key. The base storage therefore holds all the state. The attributes (group numbers, Length,
 * Time, Range, Skip) only annotate the properties; this class applies none of them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Flux {
  /// <summary>LaserDB sheaf</summary>
  class
  LaserDBPageSettings : Sheaf {

    readonly LaserDBPage
    mPage;

    /// <summary>
    /// The page goes to the base constructor, which the accessors read and write through, and is
    /// also kept in mPage.
    /// </summary>
    public
    LaserDBPageSettings( LaserDBPage page ) : base( page ) {
      mPage = page;
    }

    /// <summary>
    /// InnerCCW and OuterCCW have separate keys, so setting one never changes the other.
    /// </summary>
    [GroupNomAttribute( 17 )]
    public bool
    InnerCCW { get { return GetB( SH.LaserProcess_InnerCCW ); } set { Set( SH.LaserProcess_InnerCCW, value ); } }

    public bool
    OuterCCW { get { return GetB( SH.LaserProcess_OuterCCW ); } set { Set( SH.LaserProcess_OuterCCW, value ); } }

    // Orientation when pierce as bit field. Each bit specifies CCW (1) or CW (0)
    [Skip]
    public short[]
    PierceOrient { get { return Get< short[] >( SH.LaserProcess_PierceOrient ); } set { Set( SH.LaserProcess_PierceOrient, value ); } }

    // Method used to select CW or CCW
    public EChooseCCBy
    ChooseCCBy { get { return Get< EChooseCCBy >( SH.LaserProcess_ChooseCCBy ); } set { Set( SH.LaserProcess_ChooseCCBy, value ); } }

    [Skip]
    public bool
    ConstPower { get { return GetB( SH.LaserProcess_ConstPower ); } set { Set( SH.LaserProcess_ConstPower, value ); } }

    public ELaserProcessSeq
    LaserProcessSeq { get { return Get< ELaserProcessSeq >( SH.LaserProcess_LaserProcessSeq ); } set { Set( SH.LaserProcess_LaserProcessSeq, value ); } }

    // (lenunit) Part pierce dist to start stitch cutting
    [ Length, Range( 0, 200, 1 ) ]
    public float
    StitchCutDist { get { return GetF( SH.LaserProcess_StitchCutDist ); } set { Set( SH.LaserProcess_StitchCutDist, value ); } }

    // Specifies whether lead should approach over the calculated center or from the perimeter and at an angle
    [GroupNomAttribute( 18 )]
    public bool
    ApproachOverCenter { get { return GetB( SH.LaserProcess_ApproachOverCenter ); } set { Set( SH.LaserProcess_ApproachOverCenter, value ); } }

    /// <summary>
    /// These two are stored under Motion_ keys, unlike the LaserProcess_ keys around them, yet read
    /// and written the same way.
    /// </summary>
    [GroupNomAttribute( 6054 )]
    public bool
    CornerDwell { get => GetB( SH.Motion_CornerDwell ); set => Set( SH.Motion_CornerDwell, value ); }

    /// <summary>
    /// Kept whether or not CornerDwell is set: neither setter looks at the other property.
    /// </summary>
    [Time, Range( 0, 100, 0.1 )]
    public float
    CornerDwellTime { get => GetF( SH.Motion_CornerDwellTime ); set => Set( SH.Motion_CornerDwellTime, value ); }

    /// <summary>
    /// Width and spacing are independent keys, and neither setter checks one against the other.
    /// </summary>
    [GroupNomAttribute( 11 ), Length, Range( 0.1, 10, 0.1 )]
    public float
    WirejointWidth { get { return GetF( SH.WireJoint_WirejointWidth ); } set { Set( SH.WireJoint_WirejointWidth, value ); } }

    [Length, Range( 10, 2000, 10 ), Skip]
    public float
    WirejointSpacing { get { return GetF( SH.WireJoint_WirejointSpacing ); } set { Set( SH.WireJoint_WirejointSpacing, value ); } }

    [GroupNomAttribute( 4 )]
    [Length, Range( 0, 50, 0.5 )]
    public float
    PartGap { get { return GetF( SH.LaserProcess_PartGap ); } set { Set( SH.LaserProcess_PartGap, value ); } }

    // (mm) Scrap appearance length traversing scrap gap (grid)
    [ Length, Range( 0, 999, 0.5 ) ]
    public float
    ScrapGridAppLength { get { return GetF( SH.LaserProcess_ScrapGridAppLength ); } set { Set( SH.LaserProcess_ScrapGridAppLength, value ); } }

    [Skip]
    public ECLCSequence
    CLCSequence { get { return Get< ECLCSequence >( SH.LaserProcess_CLCSequence ); } set { Set( SH.LaserProcess_CLCSequence, value ); } }

    /// <summary>
    /// Unlike the other lengths here, this one carries no Range attribute.
    /// </summary>
    [Skip, Length]
    public float
    CLCOvercut { get { return GetF( SH.LaserProcess_CLCOvercut ); } set { Set( SH.LaserProcess_CLCOvercut, value ); } }
  }//LaserDBPageSettings






}//Flux
