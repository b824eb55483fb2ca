/*
 * Base for widgets that act on a 2D drawing. Each cursor position passes through Snapped into a
 * DwgSnap built on the drawing, drags set the snap's reference point, and Draw shows snap markers
 * before the subclass's DrawMore. Attach and Detach pair the undo subscription so that undo and
 * redo re-read the drawing.
 */
using System.Collections.Generic;

namespace Flux
{
   internal abstract class DwgWidget : Widget2D 
   {
      protected Drawing2 Dwg;

      protected DwgSnap Snap;

      protected DwgWidget( Drawing2 dwg, EMode mode, int phases, int prompt, int input ) : base( mode, phases, prompt, input ) 
      {
         Snap = new DwgSnap( Dwg = dwg );

         // Every widget except DwgPick sets UndoMark.
         if( this is not DwgPick ) 
            UndoMark = true;
      }

      public override void Attach()
      {
         Undo.Events += OnUndo;
         base.Attach();
      }

      public override void Detach()
      {
         Undo.Events -= OnUndo;
         base.Detach();
      }

      private void OnUndo( Undo.EUndoEvent obj )
      {
         // After undo or redo the drawing is taken from the current editor's part, or null when no
         // editor is open.
         if( obj is Undo.EUndoEvent.Undo or Undo.EUndoEvent.Redo )
            Dwg = PartEditor.Current?.Part.Dwg;
      }

      public sealed override void Draw()
      {
         if( ! KeyboardMode ) 
            Snap.Draw();

         DrawMore();
      }

      public override void OnMouse( EMouse em )
      {
         base.OnMouse( em );

         // The point from the latest drag becomes the reference for tangent, perpendicular and
         // construction-line snaps.
         if( em == EMouse.Drag ) 
            Snap.RefPoint = PtRecent;
      }

      protected sealed override Point2 Snapped( Point2 pt )
      {
         return Snap.Compute( pt );
      }

      protected abstract void DrawMore();

      protected const double D90 = Math.PI / 2;

      // ReSharper disable once InconsistentNaming
      protected bool NoSnaps 
      {
         // Inverse view of AllSnaps.
         get => ! Snap.AllSnaps;
         set => Snap.AllSnaps = ! value;
      }

      private static Dictionary<EIntent,EMode[]> mIntentModeMap = new Dictionary<EIntent, EMode[]>() 
      {
         { EIntent.Circle,        new[] {    EMode.Keyslot                                                            } },
         { EIntent.Corner,        new[] {    EMode.Fillet,         EMode.Chamfer,            EMode.InFillet, EMode.CornerStep } },
         { EIntent.EdgeCurved,    new[] {    EMode.LineTangent                                                        } },
         { EIntent.EdgeStraight,  new[] {    EMode.EdgeU,          EMode.EdgeV,              EMode.EdgeRecess     } },
         { EIntent.On,            new[] {    EMode.Parallel,       EMode.LinePerpendicular                          } },
         { EIntent.Xform,         new[] {    EMode.Move,           EMode.Offset,             EMode.Rotate, EMode.Scale, EMode.Mirror } }
      };
   }
}
