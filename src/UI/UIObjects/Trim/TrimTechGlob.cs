/*
 * Drives the property panel, tooltips and viewport overlay for a trim tech. The rotation fields
 * hold the mount angles read from the tech at construction, and each setter sends all three back
 * through UpdateMountXfm, so the mount transform is rebuilt from the full set. Buttons load or
 * remove a trim blank, flip the tooling or the job, and start a simulation through a jogger that
 * is built lazily. The jogger is reset before a blank is loaded and when the glob detaches.
 * Changes that add or remove panel rows call Glob.Refresh to rebuild the panel.
 */
using System.Collections.Generic;
using System.Linq;
using GLDraw;
using OpenGL;

namespace Flux
{
   /// <summary>
   /// Properties for a trim step
   /// </summary>
   [Glob( Draw = false )]
   class TrimTechGlob : Glob
   {
      /// <summary>
      /// Null until first needed; the Jogger getter builds it, and StartSim clears it so that each
      /// run gets a new one.
      /// </summary>
      CmdSimJogger _jogger = null;

      /// <summary>
      /// Local copies of the mount rotations; the tech is written from these and never read back
      /// after construction.
      /// </summary>
      double mRotX, mRotY, mRotZ;

      public TrimTechGlob( TrimTech tech ) : base( tech ) 
      {
         (mRotX, mRotY, mRotZ) = tech.GetRotations();
      }

      TrimTech Tech => (TrimTech)Obj;
      double SwingTiltProximity { get => Tech.SwingProximityTilt; set => Tech.SwingProximityTilt = value; }
      double AttitudeTilt { get => Tech.AttitudeTilt; set => Tech.AttitudeTilt = value; }
      double RotationX { get => mRotX; set => Tech.UpdateMountXfm( mRotX = value, mRotY, mRotZ ); }
      double RotationY { get => mRotY; set => Tech.UpdateMountXfm( mRotX, mRotY = value, mRotZ ); }
      double RotationZ { get => mRotZ; set => Tech.UpdateMountXfm( mRotX, mRotY, mRotZ = value ); }

      /// <summary>
      /// Return the UI elements to display for editing the current object to user, asks a glob to fill from scratch
      /// </summary>
      /// <param name="set">Elements to display/view</param>
      public override void GetUI( List<GElement> set )
      {
         set.Add( new GHeader( "Trim Tech" ) );
         // Tilt proximity is limited to 0 to 10 degrees, converted to radians by D2R.
         set.Add( new GTextBox( "Tilt proximity", EGTag.Angle, this, @"SwingTiltProximity", 0.0, IntExtensions.D2R( 10 ), 1.0 ) );
         set.Add( new GTextBox( "Attitude tilt", EGTag.Angle, this, @"AttitudeTilt", 0.0, TrimTech.MaxAttitudeTilt, 1.0 ) );
         set.Add( new GButton( "Sim", StartSim ) );

         // Each rotation box spans -π to π radians.
         double bmax = System.Math.PI, bmin = -bmax;
         set.Add( new GTextBox( "Rotate Z", EGTag.Angle, this, @"RotationZ", bmin, bmax, 1.0 ) );
         set.Add( new GTextBox( "Rotate Y", EGTag.Angle, this, @"RotationY", bmin, bmax, 1.0 ) );
         set.Add( new GTextBox( "Rotate X", EGTag.Angle, this, @"RotationX", bmin, bmax, 1.0 ) );

         // The button swaps between Load and Remove depending on whether a blank is present; both
         // handlers refresh the panel to switch the label.
         if( Tech.GotJobBlank )
            set.Add( new GButton( "Remove trim blank", RemoveTrimBlank ) );
         else
            set.Add( new GButton( "Load trim blank", LoadTrimBlank ) );

         set.Add( new GButton( "Invert tooling", Tech.FlipTooling ) );
         set.Add( new GButton( "Flip job", InvertJob ) );

         set.Add( new GCheckBox( "Traversals", Tech.ShowTraversals, ShowTraversals ) );
         set.Add( new GCheckBox( "Uses Fixture", Tech.HasFixture, OptionHasFixture ) );
         if( Tech.HasFixture ) set.Add( new GCheckBox( "Show Fixture", Tech.ShowFixture, OptionShowFixture ) );
         set.Add( new GCheckBox( "Flip approach dir", Tech.OtherApproachSide,  ApproachDirInverted ) );
      }

      public override void GetTips( List<GElement> set )
      {
         var parts = Tech.TrimJobTech.Subparts;

         set.Add( new GHeader( "Trim Tech" ) );
         set.Add( new GInfo( "Contours", parts.Sum( a => a.Contours.Count ) ) );
         set.Add( new GInfo( "Cut length", parts.SelectMany( a => a.Contours ).Sum( a => a.Length ).ToS( (int)FX.Env.UIDecimals ) ) );

         if( parts.Count() > 1)
         {
            int contourCount = parts.First().Contours.Count;
            bool anyDifferent = parts.Any( a => a.Contours.Count != contourCount );

            if( anyDifferent )
            {
               // When parts differ in contour count, each part's first glob gets this set as its
               // TempSet and appends its own tips, so per-part details follow the totals.
               parts.Select( a => Glob.GetFor( a ).First() ).ForEach( a => 
               {
                  a.GetTips( a.TempSet = set );
               }); 
            }
         }
      }

      protected override void OnDetach()
      {
         // Reset goes through the Jogger property, so it creates a jogger if none exists yet.
         Jogger.Reset();
      }

      public override void OnDraw()
      {
         /// Draw the bounding box of the model
         Bound3 bound = ((Flux.Tech)Tech).Owner.SurfaceModel.Bound;
         Lux.Color = Color32.Yellow;
         // The box is drawn through PartMountXfm, so it follows the rotations set in the panel.
         TrimUtil.DrawBoundBox( bound, Tech.PartMountXfm );
      }

      void OptionHasFixture( bool hasFixture )
      {
         Tech.HasFixture = hasFixture;
         // Refresh is needed so that the Show Fixture row appears or disappears with this option.
         Glob.Refresh();
      }

      void OptionShowFixture( bool showFixture )
      {
         Tech.ShowFixture = showFixture;
      }

      void ShowTraversals( bool showTraversals )
      {
         Tech.ShowTraversals = showTraversals;
      }

      void LoadTrimBlank()
      {
         Jogger.Reset();
         const FileDialog.EPath kOpenPaths = (FileDialog.EPath)(FileDialog.EPath.RecentPrimaryDir );
         FileDialog fd = new FileDialog( FileDialog.Mode.Pick, kOpenPaths );
         fd.Filters = new[]{ "All 3D files|*.igs;*.iges;*.stp;*.step;*.sldprt" };
         fd.RenderThumbnail = OpenFileThumbnails.Render;

         if( fd.Run( BA.MainWin) )
         {
            using( new Hourglass() )
            {
               Part part = FX.LoadPart( fd.FileName, Part.EFXLoadFlags.DontRegister, null ); /// Do not add to hub; CAM does that later

               if( part == null || part.SurfaceModel == null)
               {
                  FX.Out( EOut.HasError, "Expecting trim blank model" );
                  return;
               }

               // Every entity must be a surface; any other entity type rejects the file before the
               // shell is built.
               if( part.SurfaceModel.Entities.Any( a => !(a is E3Surface) ) )
               {
                  FX.Out( EOut.HasError, "Invalid trim blank model" );
                  return;
               }

               SolidShell shell = new SolidShell( part.SurfaceModel.Entities.Cast<E3Surface>().Select( a => a.Surface ) );
               Tech.AddTrimBlank( shell );
            }
            Glob.Refresh();
         }
      }

      void RemoveTrimBlank()
      {
         Tech.AddTrimBlank( null );
         Glob.Refresh();
      }

      void InvertJob()
      {
         // Adding π goes through the RotationX setter, so the mount transform is rebuilt; Refresh
         // then shows the new value in the Rotate X box.
         RotationX += System.Math.PI;
         Glob.Refresh();
      }

      void ApproachDirInverted( bool inverted )
      {
         Tech.OtherApproachSide = inverted;
      }

      void StartSim()
      {
         // Dropping the cached jogger makes the getter build a new one from the current offset
         // wrist toolpath's sim posture.
         _jogger = null;
         Jogger.Start();
      }

      CmdSimJogger Jogger
      {
         get => _jogger ?? ( _jogger = new CmdSimJogger( Tech, Tech.OffsetWristToolpath.GetSimPostureIntr() ) );
      }
   }
}
