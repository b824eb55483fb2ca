using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;  /// To access slider tooltip
using Flux.OpenGL;
using GLDraw;

namespace Flux
{
   /// <summary>
   /// Slider bound to the sim and it stages
   /// </summary>
   class NavSlider : Slider
   {
      /// <summary>
      /// Keeps the slider in step with the sim. The slider value is a clock running across the
      /// summed step durations of the current stage.
      /// </summary>
      public NavSlider( ISimRoot root )
      {
         mRoot = root;
         Maximum = 9.9999999;
         // A frame built from -1 never matches a real stage, so the first sync reloads mSteps and
         // Maximum.
         mFrame = new SFrame( -1 );
         
         // Watches the root only while loaded, so an unloaded slider stops receiving property
         // changes.
         Loaded += (s,e) => mRoot.PWatch( OnPropChanged );
         Unloaded += (s,e) => mRoot.PUnwatch( OnPropChanged );

         // Syncs the position before ValueChanged is hooked, so setting the first Value does not
         // write a frame back to the root.
         OnPropChanged( mRoot, EProp.SimFrame );
         ValueChanged += (s, e) => OnValueChanged();
      }
      /// <summary>
      /// Splits a clock into a step index and a 0..1 fraction of that step. With durations 2 and 3,
      /// clock 3.5 gives step 1 and lie 0.5. A clock past the total gives the last step with lie 1.
      /// </summary>
      void GetPhaseAndLie( double clock, out int step, out double lie )
      {
         for( int a = 0; a < mSteps.Length; a++ )
         {
            double span = mSteps[a].Duration;
            // Uses <= so a clock exactly on a boundary stays at the end of the earlier step, with
            // lie 1.
            if( clock <= span )
            {
               lie = clock / span;
               step = a;
               return;
            }
            else
            {
               clock -= span;
            }
         }
         step = mSteps.Length - 1;
         lie = 1.0;
      }
      /// <summary>
      /// Turns a slider move into a root frame. miUpdating blocks re-entry, since setting
      /// mRoot.Frame raises SimFrame back into OnPropChanged.
      /// </summary>
      void OnValueChanged()
      {
         if( !miUpdating )
         {
            miUpdating = true;
            SFrame cur = mRoot.Frame;
            ImmutableArray<ISimStep> steps = mRoot.IStages[cur.Stage].ISteps;
            // Reloads the steps when the stage changed or its step count differs from the cached
            // one.
            if( cur.Stage != mFrame.Stage || steps.Length != mSteps.Length )
            {
               mSteps = mRoot.IStages[cur.Stage].ISteps;
               // Sits just under the total so the top of the thumb's travel still maps inside the
               // last step.
               Maximum = mSteps.Sum( a => a.Duration ) - 1e-6;
            }
            Glob.ToolTipSrc = null;             /// Abort any hovering tooltip
            GetPhaseAndLie( Value, out int step, out double lie );
            ISimStep st = mRoot.IStages[cur.Stage].ISteps[step];
            // The slider stays linear, and only the fraction within the step is reshaped.
            lie = ApplyXferFn( st.XferFn, lie );
            mRoot.Frame = mFrame = new SFrame( cur.Stage, step, lie );
            miUpdating = false; 
         }
      }
      /// <summary>
      /// Maps a 0..1 fraction onto a 0..1 progress curve. For Ease, 0.25 gives 0.125 and 0.75 gives
      /// 0.875. An unlisted function throws.
      /// </summary>
      double ApplyXferFn( EXferFn fn, double lie )
      {
         double map = 1.0 - lie;
         switch( fn )
         {
            case EXferFn.Ease: return lie < 0.5 ? 2.0 * lie * lie : 1.0 - 2.0 * map * map;
            case EXferFn.Linear: return lie;
            case EXferFn.Accelerate: return lie * lie;
            case EXferFn.Decelerate: return 1.0 - map * map;
            case EXferFn.FadeIn: return ( lie * 2.0 ).Clamp();
            case EXferFn.BandIn: return lie < 0.5 ? lie * lie : ( lie * 2.0 - 1.0 ).Along( 0.25, 1.0 );
            case EXferFn.BandOut: return lie < 0.5 ? ( lie * 2.0 ).Along( 0.0, 0.75 ) : 1.0 - map * map;
            default: throw new NotImplementedException();
         }
      }
      protected override void OnThumbDragStarted( DragStartedEventArgs e )
      {
         base.OnThumbDragStarted( e );
         UpdateTooltip();
      }
      protected override void OnThumbDragDelta( DragDeltaEventArgs e )
      {
         // The base handler runs first because it refreshes the tooltip with the raw number that
         // UpdateTooltip reads.
         base.OnThumbDragDelta( e );
         UpdateTooltip();
      }
      /// <summary>
      /// Slider keeps its auto tooltip in a private field, so it is fetched by reflection once and
      /// cached. If the field is not found, the numeric tooltip stays.
      /// </summary>
      void UpdateTooltip() 
      {
         if( mAutoTooltip == null )
         {
            FieldInfo tips = typeof( Slider ).GetField( "_autoToolTip", BindingFlags.Instance | BindingFlags.NonPublic );
            if( tips != null )
            {
               mAutoTooltip = tips.GetValue( this ) as ToolTip;
            }
         }
         if( mAutoTooltip != null )
         {
            // Content still holds the numeric value at this point. It is read back as a clock and
            // then replaced by the step's description.
            GetPhaseAndLie( BA.Convert<double>( mAutoTooltip.Content ), out int step, out double lie );
            mAutoTooltip.Content = mSteps[step].Describe( lie );
         }
      }
      /// <summary>
      /// A Stage or Thumbnail change resets mFrame so the steps reload, then it is handled as a
      /// frame change. Nothing happens while thumbnailing or while this slider is pushing its own
      /// frame.
      /// </summary>
      void OnPropChanged( object obj, EProp prop )
      {
         if( prop == EProp.Stage || prop == EProp.Thumbnail )
         {
            mFrame = new SFrame( -1 );
            prop = EProp.SimFrame;
         }
         if( prop == EProp.SimFrame && !miUpdating && !mRoot.Thumbnailing )
         {
            miUpdating = true;
            SFrame now = mRoot.Frame;
            ImmutableArray<ISimStep> steps = mRoot.IStages[now.Stage].ISteps;
            if( now.Stage != mFrame.Stage || steps.Length != mSteps.Length )
            {
               mSteps = mRoot.IStages[now.Stage].ISteps;
               Maximum = mSteps.Sum( a => a.Duration ) - 1e-6;
            }
            // Position is the sum of the earlier steps' durations plus the current step's share.
            // With durations 2 and 3, step 1 at lie 0.5 gives 3.5.
            double value = mSteps.Take( now.Step ).Sum( a => a.Duration );
            value += mSteps[now.Step].Duration * now.Lie;
            // Set only when the stage or step differs from the last frame seen here.
            bool force = mLastFrame.Stage != now.Stage || mLastFrame.Step != now.Step;
            mFrame = mLastFrame = now; 

            if( !GL.Simulating | force ) /// Force override user drags when going Previous/Next 
            {
               Value = value;
            }
            miUpdating = false;
         }
      }
      SFrame mLastFrame = default;
      ISimRoot mRoot;
      ImmutableArray<ISimStep> mSteps;
      ToolTip mAutoTooltip;
      bool miUpdating;
      SFrame mFrame;
   }


   /// <summary>
   /// Mouse dragger for shuffling stage cells
   /// </summary>
   class NavStageDragger : MouseDragger
   {
      /// <summary>
      /// Cells are indexed by stage index, so mDrag entries index both mCells and mTransform.
      /// </summary>
      public NavStageDragger( Navigator nav, IEnumerable<Border> boxes, double cxBox ) : base( nav )
      {
         ( mNav = nav ).Focus();                /// To escape a Slider stealing keyboard focus
         mCells = boxes.ToList();
         mRoot = mNav.Root;
         mDrag = mRoot.DragStages;             /// The connected run of stages the user grabbed to move
         mDragCells = mDrag.Select( a => mCells[a] ).ToList();
         mdx = cxBox;                          /// Horz distance from one slot to the next

         // The grabbed cell is the current frame's stage, and it is expected to be one of mDrag.
         mnDrag = mRoot.Frame.Stage;
         mx0 = mCells[0].TranslatePoint( new Point( 0, 0 ), mNav ).X;   /// Start coordinate of 1st cell in nav coordinates
         mxHold = Mouse.GetPosition( mCells[mnDrag] ).X - cxBox / 2;    /// Where the mouse grabbed inside the cell, relative to center
      }
      protected override void Action( EAct act )
      {
         switch( act )
         {
            case EAct.Start:
            {
               /// Offset cells occupying intermediate insertion points
               mTransform = Enumerable.Range( 0, mCells.Count ).Select( a => new TranslateTransform( 0, 0 ) ).ToList();
               mCells.Mash( mTransform, ( a, b ) => 
               {
                  a.RenderTransform = b;
                  Canvas.SetZIndex( a, 0 );        /// Yield to dragging cell order
               } );
               
               /// Raise the connected run that's dragging
               mDrag.ForEach( a => mTransform[a].Y = 4 );
               mDragCells.ForEach( a => 
               { 
                  Canvas.SetZIndex( a, 1 );
                  a.Opacity = 0.7;
               } );
               break;
            }
            case EAct.Drag:
            {
               /// Which start in the run is dropped at in the connected run (not counting self)
               DropPos = (int)( ( ( Pt.X - mxHold - mx0 ) / mdx ) + 0.5 ).Clamp( 0, mCells.Count );  /// posCursor->new index
               // Adding this to every run cell puts the grabbed cell's offset at Pt.X - Anchor.X,
               // while the run keeps its spacing.
               double dx = Pt.X - Anchor.X - mTransform[mnDrag].X;                              /// "Instant" motion since last event
               foreach( int id in mDrag ) mTransform[id].X += dx;
               break;
            }
            case EAct.Exit:
            {
               mDragCells.ForEach( a => a.Opacity = 1 );
               mCells.ForEach( a => a.RenderTransform = null );
               mNav.Cursor = null;
               break;
            }
            case EAct.Commit:
            {
               // Visuals are restored before the sequence is applied.
               Action( EAct.Exit );
               // The true call only tests the order. The false call applies it and records undo.
               // mNewOrder stays empty if the cell never left its slot.
               if( mNewOrder.Count > 0 && mRoot.SetSequence( mNewOrder, true ) )   /// Except on a no-op where user drops back in place
               {
                  using( new Hourglass() )
                  {
                     mRoot.SetSequence( mNewOrder, false );
                     Undo.Mark( MiscExtensions.XL( 4903 ) );   /// "Re-order simulation"
                  }
               }
               else if( mNewOrder.Count > 0 )
               {
                  FX.Out( EOut.Normal, 809 );   /// "Order would create a loop. Fix the connections first."
               }
               break;
            }
         }
         return;
      }
      int DropPos
      {
         set
         {
            if( mDropPos != value )                        /// Guard against less frequent but still redundant events
            {
               mDropPos = value;
               if( mDropPos != mnDrag ) mDragged = true;   /// Flag as dragged once its anywhere but its original position
               // Until the cell has left its original slot, nothing is computed there. After it
               // has left, returning rebuilds the original order.
               if( !mDragged && mDropPos == mnDrag ) return;
               
               mNewOrder.Clear();
               // With run {3,4,5} grabbed at 4 (first = 1), a drop at 1 gives d = 0 and a drop at
               // 6 gives d = 7.
               int first = mDrag.IndexOf( mnDrag );        /// The id of the dragged cell within the drag set

               int d = mDropPos;                           /// The new position of the dragged cell within the old unchanged ordering
               if( d < mnDrag )
               {
                  d -= first;                              /// Cells are moving lower in the sequence, so move the new position down...
               }                                           /// ...by the amount we grabbed that cell by
               else
               {
                  d += ( mDrag.Length - 1 ) - first;       /// Move it up by the count of cells minus grabbed index minus the 1 that's already grabbed
               }
               d = d.Clamp( 0, mCells.Count );             /// Clamp to bounds
         
               /// Compute the new ordering of cells if they were dropped here
               for( int a = 0; a < d; a++ ) if( !mDrag.Contains( a ) ) mNewOrder.Add( mRoot.IStages[a] );
               foreach( int b in mDrag ) mNewOrder.Add( mRoot.IStages[b] );
               for( int a = d; a < mRoot.IStages.Length; a++ ) if( !mDrag.Contains( a ) ) mNewOrder.Add( mRoot.IStages[a] );
               
               /// Visibly offset other cells to ready the space for insertion
               for( int a = 0; a < mTransform.Count; a++ )
               {
                  int z = mNewOrder.IndexOf( mRoot.IStages[a] );
                  // Each cell slides by its change of index times the slot width. A move from
                  // index 2 to 5 shifts it by 3 * mdx.
                  mTransform[a].X = ( z - a ) * mdx;
               };
               // A No cursor shows while the tested order is rejected.
               mNav.Cursor = mRoot.SetSequence( mNewOrder, true ) ? null : Cursors.No;
            }
         }
      }
      bool mDragged;                   /// Set if not dropped in the same place
      int mDropPos = -1;               /// Position of where dragged cells are set to resume
      Navigator mNav;
      ISimRoot mRoot;
      int mnDrag;                      /// The id cell being grabbed to drag
      int[] mDrag;                     /// All stages dragging in the connected selection
      List<Border> mCells;             /// Sim nav controls to move around
      List<Border> mDragCells;         /// Sim nav cells that are being dragged around
      double mx0;
      double mdx;                      /// Screen coordinates
      double mxHold;                   /// Where the mouse was placed w.r.t. center, to relate to mouse changes
      List<TranslateTransform> mTransform = new List<TranslateTransform>();
      List<ISimStage> mNewOrder = new List<ISimStage>();
   }


   /// <summary>
   /// Slider with custom skin (Speeds up and slows down while you're sliding)
   /// </summary>
   public class SpeedSlider : Slider
   {
      public SpeedSlider()
      {
         // If the resource is missing or is not a ControlTemplate, the as cast leaves Template
         // null.
         Template = UI.App.Resources[ "SpeedSliderTemplate" ] as ControlTemplate;
         AutoToolTipPlacement = AutoToolTipPlacement.TopLeft;
         // High precision keeps enough digits in the tooltip text for the percent conversion
         // below.
         AutoToolTipPrecision = 10;
      }
      protected override void OnThumbDragStarted( DragStartedEventArgs e )
      {
         base.OnThumbDragStarted( e );
         UpdateTooltip();
      }
      protected override void OnThumbDragDelta( DragDeltaEventArgs e )
      {
         base.OnThumbDragDelta( e );
         UpdateTooltip();
      }
      void UpdateTooltip() 
      {
         if( mAutoTooltip == null && mAutoTooltip == null )
         {
            FieldInfo tips = typeof( Slider ).GetField( "_autoToolTip", BindingFlags.Instance | BindingFlags.NonPublic );
            if( tips != null )
            {
               mAutoTooltip = tips.GetValue( this ) as ToolTip;
            }
         }
         if( mAutoTooltip != null )
         {
            // The value is treated as a fraction, so 0.5 shows as 50%.
            double percent = BA.Convert<double>( mAutoTooltip.Content );
            mAutoTooltip.Content = MiscExtensions.XL( 907 /*"Speed"*/ ) + " " + ( percent * 100 ).ToS( 0 ) + "%";
         }
      }
      ToolTip mAutoTooltip;
   }
}
