/*
 * A FoldGlob panel for the unload of a fold section. The constructor takes the section and its
 * centering from the proxy and sets the simulation to the final ops' UnloadA phase. GetUI adds
 * text boxes named after the Rotate and GripDY properties, which read and write the centering's
 * unload heading and gripper Y and redraw the tech after each change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Flux {
  //
  // Start UnloadRotate
  //
  class
  UnloadRotateGlob : FoldGlob {

    FoldSection    mSection;
    FPartCentering mCenter;

    // x --
    public
    UnloadRotateGlob( UnloadRotateProxy proxy ) : base( proxy, proxy.Section.FTech ) {

      mSection = proxy.Section;
      mCenter  = mSection.FTech.Centering;

      mTech.SimFrame = new FSimFrame( mSection.Ops.Final()[ EFPhase.UnloadA ], 0 );
    }

    //
    // ^ FoldGlob
    //
    public override void
    GetUI( List< GElement > set ) {

      set.Add( new GTextBox( EGTag.UnloadRotate, this, "Rotate",  -180, 180, 90 ) );
      set.Add( new GTextBox( EGTag.UnloadGripDY, this, "GripDY",  -1500, 1500, 10 ) );
    }

    double
    Rotate {
      // The unload heading relative to the section's heading, turned by π and normalized, so an
      // unload heading of section heading + π reads as 0.
      get { return Geo.NormalizeAngle( mCenter.UnloadHeading - mSection.Heading + Math.PI ); }
      set {
        mCenter.UnloadHeading = Geo.NormalizeAngle( value + mSection.Heading - Math.PI );
        // After a heading change, the GripDY box's shown value is refreshed.
        Glob.DataToScreen( EGTag.UnloadGripDY );
        mTech.Redraw( rPick: true );
      }
    }

    double
    GripDY {
      get {  return mCenter.UnloadGripperY; }
      set {
        mCenter.UnloadGripperY = value;
        mTech.Redraw( rPick: true );
      }
    }

  }//UnloadRotateGlob
  //
  // End UnloadRotateGlob
  //

  class
  UnloadRotateProxy {
    public FoldSection Section;
  }//UnloadRotateProxy


}//Flux
