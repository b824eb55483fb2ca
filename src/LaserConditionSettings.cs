/*
 * Exposes the settings of one laser condition as typed properties over the Sheaf store: approach
 * and escape leads, piercing and corner handling. Each property reads and writes one SH key
 * through Get, GetF, GetB, GetS and Set. Attributes on the properties give units, ranges and
 * grouping. Only ApproachTypes writes a default back when its stored value is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Flux {
  /// <summary>Settings used per LaserCondition</summary>
  partial class
  LaserConditionSettings : Sheaf {

    /// <summary>
    /// The condition these settings belong to; it is set once in the constructor and never
    /// reassigned.
    /// </summary>
    readonly LaserCondition
    mCond;

    [ GroupNomAttribute( 16 ), Ordered ]
    public EAppType[]
    ApproachTypes {
      get {
        var v = Get< EAppType[] >( SH.App_ApproachType );
        // Reading this property can write to the store: when the array is null or empty, it stores
        // and returns a single Straight approach, so later reads see that value.
        if( v == null || v.Length == 0 ) {
          v = new EAppType[]{ EAppType.Straight };
          Set( SH.App_ApproachType, v );
        }
        return v;
      }
      // The setter stores the value as given, even null or empty; the getter then puts the default
      // back on the next read.
      set { Set( SH.App_ApproachType, value ); }
    }

    /// <summary>
    /// AppLength, AppRadius and AppAngle are floats read through GetF; the Range attribute carries
    /// their bounds, here 0 to 100.
    /// </summary>
    [Length, Range( 0, 100, 0.1 )]
    public float
    AppLength { get { return GetF( SH.App_AppLength ); } set { Set( SH.App_AppLength, value ); } }

    [Length, Range( 0, 25, 0.1 )]
    public float
    AppRadius { get { return GetF( SH.App_AppRadius ); } set { Set( SH.App_AppRadius, value ); } }

    /// <summary>
    /// A signed angle; the Range allows -90 through 90.
    /// </summary>
    [Degree, Range( -90, 90, 1 )]
    public float
    AppAngle { get { return GetF( SH.App_AppAngle ); } set { Set( SH.App_AppAngle, value ); } }

    // Scale applied to an entire lead, used in conjunction with ReducedAppTriggerVal to trigger lead trim
    [Percent, Range( 0, 1, 0.05 )]
    public float
    ReducedApp { get { return GetF( SH.App_ReducedApp ); } set { Set( SH.App_ReducedApp, value ); } }

    // Length of approach segment prior to the quick-switch to HighCond
    [Length, Range( 0, 20, 0.5 )]
    public float
    PreCutLength { get { return GetF( SH.App_PreCutLength ); } set { Set( SH.App_PreCutLength, value ); } }

    // Stop the beam after completing appraoch and resume when pierce starts
    public bool
    DwellAfterApproach { get { return GetB( SH.App_DwellAfterApproach ); } set { Set( SH.App_DwellAfterApproach, value ); } }


    /// Escape lead length
    [Length, Range( 0, 100, 0.1 )]
    public float
    EscLength { get { return GetF( SH.App_EscLength ); } set { Set( SH.App_EscLength, value ); } }

    [Length, Range( 0, 25, 0.1 )]
    public float
    EscRadius { get { return GetF( SH.App_EscRadius ); } set { Set( SH.App_EscRadius, value ); } }

    [Degree, Range( -90, 90, 1 )]
    public float
    EscAngle { get { return GetF( SH.App_EscAngle ); } set { Set( SH.App_EscAngle, value ); } }

    /// <summary>
    /// Read as an EPierce enum through the generic Get rather than GetF.
    /// </summary>
    [GroupNomAttribute( 18 )]
    public EPierce
    Pierce { get { return Get< EPierce >( SH.App_Pierce ); } set { Set( SH.App_Pierce, value ); } }

    [Skip]
    public string
    PierceTool { get { return GetS( SH.App_PierceTool ); } set { Set( SH.App_PierceTool, value ); } }

    [Skip]
    public float
    PierceToolLie { get { return GetF( SH.App_PierceToolLie ); } set { Set( SH.App_PierceToolLie, value ); } }

    // Lead must not intersect a contour circumscribed this rad around a hole
    [Length]
    public float
    NoPierceZone { get { return GetF( SH.App_NoPierceZone ); } set { Set( SH.App_NoPierceZone, value ); } }

    [Length, Skip]
    public float
    PowerPierceDist { get { return GetF( SH.App_PowerPierceDist ); } set { Set( SH.App_PowerPierceDist, value ); } }

    // Offset from a lead to a part contour
    [Length]
    public float
    MinDistFromAppBaseToCorner { get { return GetF( SH.App_MinDistFromAppBaseToCorner ); } set { Set( SH.App_MinDistFromAppBaseToCorner, value ); } }

    // Angles above this constitute a corner
    [GroupNomAttribute( 6054 ), Degree, Range( 0, 180, 1 )]
    public float
    NoCornerProcAngle { get => GetF( SH.Motion_NoCornerProcAngle ); set => Set( SH.Motion_NoCornerProcAngle, value ); }

    /// <summary>
    /// The corner settings from here on use Motion_ keys of SH, not the App_ keys above.
    /// </summary>
    public ECornerDetours
    CornerDetours { get => Get< ECornerDetours >( SH.Motion_CornerDetours ); set => Set( SH.Motion_CornerDetours, value ); }

    /// <summary>
    /// Stored as a DRange and read through the generic Get.
    /// </summary>
    public DRange
    CornerRoundingRadius { get => Get< DRange >( SH.Motion_CornerRoundingRadius ); set => Set( SH.Motion_CornerRoundingRadius, value ); }

    public DRange
    CornerLoopingRadius { get => Get< DRange >( SH.Motion_CornerLoopingRadius ); set => Set( SH.Motion_CornerLoopingRadius, value ); }
  }//LaserConditionSettings
}//Flux
