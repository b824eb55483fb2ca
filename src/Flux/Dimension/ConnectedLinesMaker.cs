/*
 * Draws a chain of connected straight lines, or tangent arcs while Ctrl is held, from mouse clicks
 * or typed values. OnMouse builds a preview segment from the last committed point mLast to the
 * mouse, AddSegment hands that segment to the drawing and refreshes the panel boxes, and DrawMore
 * shows the preview. mSlope holds the end slope of the previous segment, so NaN means no chain is
 * running yet. Escape clears mSeg, mSlope and mLast together.
 */
namespace Flux;

class ConnectedLinesMaker : DwgWidget
{
   Segment? mSeg;
   Point2 mLast = Point2.Nil;
   double mSlope = double.NaN;

   public ConnectedLinesMaker(Drawing2 dwg) : base(dwg, EMode.Lines, 3, 3566, 3569)
   {
      // Box 5 takes an angle; AddSegment and TypedIn fill boxes 4 and 5 with the distance and
      // angle from mLast.
      this.SetInputType(5, EWidgetInput.Angle);
      this.TypingShiftsPhase = false;
      this.ManualPhase = true;
   }
   protected override void Completed()
   {
   }

   protected override void DrawMore()
   {
      if (this.mSeg != null)
      {
         Lux.DrawPline(this.mSeg.Value.ToPline());
      }
   }
   protected override void OnMouse(int phase, bool click)
   {
      this.Set(0, this.PtRecent, click);

      if (click)
      {
         // Record whether this click starts the chain before AddSegment can clear mSeg; the first
         // click has no preview yet, so it only sets mLast.
         bool first = this.mSeg == null;
         this.AddSegment();

         // After a later click, mLast moves to the clicked point only if AddSegment kept the
         // segment; when Dwg.Add returned true the chain was reset and mLast stays Nil.
         if (first || this.mSeg != null)
         {
            this.mLast = this.PtRecent;
         }
         return;
      }

      if (!this.mLast.IsNil)
      {
         this.mSeg = new Segment(this.mLast, this.PtRecent);

         // With Ctrl held and a previous end slope known, the preview becomes the first segment of
         // an arc leaving mLast at that slope; if MakeArc returns null the straight segment stays.
         if (!this.mSlope.IsNaN() && UI.CtrlPressed)
         {
            var pl = Pline.MakeArc(this.mLast, this.mSlope, this.PtRecent);

            if (pl != null)
            {
               this.mSeg = pl[0];
            }
         }
      }
   }
   protected internal override void PanelKeyPressed(System.Windows.Input.Key key)
   {
      if (key == System.Windows.Input.Key.Escape)
      {
         this.mSeg = null;
         this.mSlope = double.NaN;
         this.mLast = Point2.Nil;
         this.Panel.Phase = 0;
      }
      else if (key == System.Windows.Input.Key.Enter)
      {
         // Enter builds the segment from the typed start point (boxes 0, 1) and offset (boxes 2,
         // 3); e.g. start (10, 5) with offset (3, 4) ends at (13, 9).
         var p0 = Geo.P2(this.Arg[0], this.Arg[1]);
         var p1 = p0.Move(this.Arg[2], this.Arg[3]);

         this.mSeg = new Segment(p0, p1);
         this.AddSegment();

         this.Set(0, p1, true);

         if (this.mSeg != null)
         {
            this.mLast = p1;
         }
      }

      this.KeyboardMode = false;
      this.FocusOnPanel(false);
   }
   protected override void TypedIn(int box, double value)
   {
      var p0 = this.PtRecent;
      var p1 = Point2.Nil;

      switch (box)
      {
         // Typing X or Y moves the start point itself, so mLast and PtRecent follow the typed
         // coordinate.
         case 0: this.PtRecent = p0 = this.mLast = Geo.P2(value, p0.Y); break;
         case 1: this.PtRecent = p0 = this.mLast = Geo.P2(p0.X, value); break;
         case 2: p1 = p0.Move(value, this.Arg[3]); break;
         case 3: p1 = p0.Move(this.Arg[2], value); break;
         case 4: p1 = p0.RadialMove(value, this.Arg[5]); break;
         case 5: p1 = p0.RadialMove(this.Arg[4], value); break;
      }

      // For boxes 0 and 1, p1 comes from the current offset in boxes 2 and 3.
      if (p1.IsNil)
      {
         p1 = p0.Move(this.Arg[2], this.Arg[3]);
      }

      switch (box)
      {
         // Keeps the offset and polar boxes consistent: an edited offset refreshes distance and
         // angle, and an edited distance or angle refreshes the offset.
         case 2 or 3:
            {
               this.Set(4, p0.DistTo(p1), true);
               this.Set(5, p0.AngleTo(p1), true);
               break;
            }
         case 4 or 5:
            {
               this.Set(2, p1 - p0, true);
               break;
            }
      }
   }
   #region Private
   void AddSegment()
   {
      if (this.mSeg is not Segment s)
      {
         return;
      }

      // Boxes 2 to 5 are refreshed from the committed run before mSlope is overwritten.
      this.Set(2, this.PtRecent - this.mLast, true);
      this.Set(4, this.mLast.DistTo(this.PtRecent), true);
      this.Set(5, this.mLast.AngleTo(this.PtRecent), true);

      // chain is true only when a previous end slope exists; the new end slope at parameter 1 then
      // feeds the next Ctrl arc.
      bool chain = !this.mSlope.IsNaN();
      this.mSlope = s.GetSlopeAt(1);

      if (this.Dwg.Add(s.ToPline(), chain))
      {
         this.mLast = Point2.Nil;
         this.mSlope = double.NaN;
         this.mSeg = null;

         Undo.Mark(this.Mode.XL());
      }

      // Panel phase is 0 with no start point, 1 with a start point but no slope, and 2 while a
      // chain is running.
      this.Panel.Phase = this.mLast.IsNil ? 0 : this.mSlope.IsNaN() ? 1 : 2;
   }
   #endregion
}
