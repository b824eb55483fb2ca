/*
 * Finds the point the cursor should snap to in one or more 2D drawings, each placed by its own
 * matrix, and draws the snap markers. CompositeDrawing holds the drawings with their matrices.
 * DwgSnap.Compute first gathers segments near the cursor and construction lines through earlier
 * snap points. It then tries each kind of candidate, keeps the one strictly nearest the cursor
 * inside the pick box, and falls back to a plain on-curve point. The result fields, the segment
 * lists and the active point list are shared state that Draw and the Segment, Entity and Snap
 * properties read afterwards, so Compute must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
   /// <summary>
   /// Keeps drawings and their placement matrices in two parallel lists whose indexes match, since
   /// each Add appends to both.
   /// </summary>
   internal class CompositeDrawing
   {
      public CompositeDrawing() {}

      public CompositeDrawing( Drawing2 dwg ) { Add( dwg ); }

      public void Add( Drawing2 dwg, Matrix2 xfm )
      {
         mDwgs.Add( dwg );
         mXfms.Add( xfm );
      }

      public void Add( Drawing2 dwg )
      {
         mDwgs.Add( dwg );
         // A drawing added without a matrix is placed unchanged, with the identity transform.
         mXfms.Add( Matrix2.Identity );
      }

      /// <summary>
      /// Yields each drawing paired with its matrix in the order added.
      /// </summary>
      public IEnumerable<Tuple<Drawing2,Matrix2>> GetDrawings()
      {
         for( int i = 0, c = mDwgs.Count; i < c; i++ ) 
            yield return Tuple.Create( mDwgs[i], mXfms[i] );
      }

      private List<Drawing2> mDwgs = new List<Drawing2>();
      private List<Matrix2>  mXfms = new List<Matrix2>();
   }
   
   /// <summary>
   /// Snap-to-curve routine.
   /// </summary>
   internal class DwgSnap
   {
      public DwgSnap( Drawing2 dwg )
      {
         mSource = new CompositeDrawing(dwg);
      }

      public DwgSnap( Drawing2 dwg, Matrix2 xfm )
      {
         var cd = new CompositeDrawing();
         cd.Add( dwg, xfm );
         mSource = cd;
      }

      /// <summary>
      /// The composite is held by reference, so drawings added to it later are searched on the next
      /// Compute.
      /// </summary>
      public DwgSnap( CompositeDrawing source )
      {
         mSource = source;
      }

      /// <summary>
      /// When false, Check and SetSnap reject every kind but On, and construction lines are not
      /// gathered. The node and intersection passes are also skipped and AddActivePoint records
      /// nothing, so only the on-curve fallback remains; Draw also hides labels and construction
      /// lines.
      /// </summary>
      public bool AllSnaps = true;

      /// <summary>
      /// Has effect only together with AllSnaps; gates the building of construction lines through
      /// active points and the reference point.
      /// </summary>
      public bool ConstructionSnaps = true;


      /// <summary>
      /// Segment that produced the current snap, or null when mSegClose is -1 because no segment
      /// won.
      /// </summary>
      public Segment? Segment {
         get {
            return mSegClose < 0 || mSegClose >= mSegs.Count ? null : (Segment?)mSegs[mSegClose];
         }
      }

      public ESnap Snap => mSnap;

      public Point2 SnapPt => mPtSnap;

      /// <summary>
      /// Entity owning the snapped segment, read at the same index in the parallel entity list.
      /// </summary>
      public Entity2 Entity {
         get { return mSegClose < 0 || mSegClose > mSegs.Count ? null : mEnts[mSegClose]; }
      }

      /// <summary>
      /// Defaults to Nil, which switches off the reference node, tangent and perpendicular snaps
      /// and the lines through this point.
      /// </summary>
      public Point2 RefPoint {
         set { mPtRef = value; }
      }


      /// <summary>
      /// Resets only the snap kind, so Draw stops showing the filled marker and label; the snapped
      /// point itself is kept.
      /// </summary>
      public void ClearSnap()
      {
         mSnap = ESnap.None;
      }

      public Point2 Compute( Point2 pt )
      {
         return Compute( pt, FX.PickBoxF );
      }

      /// <summary>
      /// Returns the snapped point, or ptIn itself when nothing lies within pickBoxF. Check accepts
      /// a point only if it is strictly closer than the best so far, starting from the squared pick
      /// size, so the nearest candidate wins and on a tie the one tried first keeps it. Example:
      /// with a pick size of 0.5, an endpoint 0.3 away (0.09 squared) beats a midpoint 0.4 away
      /// (0.16).
      /// </summary>
      public Point2 Compute( Point2 ptIn, double pickBoxF )
      {
         mPtIn         = ptIn;
         mPick         = pickBoxF;
         mPickSq       = mPick * mPick;

         // Fills mSegs and mEnts with segments near the cursor, already mapped into the shared
         // space; every later pass works on this list.
         GatherCloseSegs();

         // Construction lines come from mActivePts, which PostProcess filled during earlier calls,
         // so tracking lines appear only through points snapped before.
         if( AllSnaps && ConstructionSnaps )
            GatherConstructionLines();

         // Both best distances start at the pick size squared, so only candidates inside the pick
         // box can win; mDistSqOn tracks the on-curve fallback separately so it cannot displace a
         // feature snap.
         mDistSq = mDistSqOn = mPickSq;  
         mSnap         = ESnap.None;
         mPtSnap       = ptIn;

         // -1 marks that no construction line or segment is behind this result yet.
         mUsedCons1 = mUsedCons2 = -1;
         mSegClose = -1;
         mPtOnSnap = Point2.Nil;

         // Snap to feature points on each close segment.

         for( int i = 0; i < mSegs.Count; i++ )
            GetSegmentSnap( mSegs[i], i );

         if( AllSnaps )
         {
            // The reference point itself is a node candidate.
            if( ! mPtRef.IsNil )
               Check( mPtRef, ESnap.Node );

            // Point entities on visible layers are node candidates, mapped by their drawing's
            // matrix.
            foreach( var tuple in mSource.GetDrawings() )
            {
               foreach( E2Point ep in tuple.Item1.Entities.OfType<E2Point>() )
                  if( ep.Layer.Visible )
                     Check( ep.Pt * tuple.Item2, ESnap.Node );
            }

            // Check intersections between curve pairs.

            for( int i = 1; i < mSegs.Count; i++ )
            {
               // Each unordered pair of segments is tested once (j below i); the winning pair is
               // kept so PostProcess can add the normals of both curves.
               Segment a = mSegs[i];

               for( int j = 0; j < i; j++) 
               {
                  Point2[] pts = a.GetIntersections( mSegs[j] );
                  if( pts != null )
                  {
                     foreach( Point2 pt in pts ) 
                        if( Check(pt, ESnap.Intersection) )
                        {
                           mSegClose = mSegIntersect1 = i;
                           mSegIntersect2 = j;
                        }
                  }
               }
            }
         
            // Check segment-construction line intersections (only if geosnap is still nothing).

            if( mSnap == ESnap.None )
            {
               // This block runs only when no feature snap was found, so a geometric snap is
               // preferred to a construction-line hit; j records the winning line for Draw.
               foreach( Segment seg in mSegs )
                  for( int j = mConsLine.Count - 1; j >= 0; j-- )
                  {
                     mTmp.Clear();
                     var cl = mConsLine[j];
                     seg.GetIntersections( cl.A, cl.B, mTmp );

                     foreach( Point2 pt in mTmp )
                        if( Check( pt, ESnap.IntersectCons ) )
                           mUsedCons1 = j;
                  }
            }

            // Check lines against each other or for snap (only if geosnap is still nothing).

            if( mSnap == ESnap.None )
            {
               // Each construction line offers the cursor's foot of perpendicular as an On
               // candidate, competing only with mDistSqOn, and each pair of lines offers its
               // crossing as an IntersectCons candidate.
               for( int i = 0; i < mConsLine.Count; i++ )
               {
                  var cl = mConsLine[i];
                  Point2 pt = mPtIn.SnapToLine( cl.A, cl.B );
                  double distSq = pt.DistToSq( mPtIn );

                  if( distSq < mDistSqOn ) {
                     mDistSqOn  = distSq;
                     mPtOnSnap  = pt;
                     mUsedCons1 = i;
                  }

                  // Line-line snap.

                  for( int j = 0; j < i; j++ )
                  {
                     var cl2 = mConsLine[j];
                     Point2 ptI = default;
       
                     if( Geo.LineXLine( cl.A, cl.B, cl2.A, cl2.B, ref ptI ) )
                     {
                        if( Check( ptI, ESnap.IntersectCons ) ) 
                        { 
                           mUsedCons1 = i;
                           mUsedCons2 = j;
                        }
                     }
                  }
               }
            }
         }

         // Promotes the fallback to On and records active points from this result for later
         // construction lines.
         PostProcess();

         return mPtSnap;
      }

      /// <summary>
      /// Draws in fixed screen space: a plus at the raw cursor, an X at the snapped point, and a
      /// filled square with the kind's label when snapped. It then draws markers and long
      /// extensions of the construction lines used, and restores the caller's layer at the end.
      /// </summary>
      public void Draw( bool iDrawSnapPoint = true )
      {
         ELayer old = Lux.Layer;
         Lux.Layer = ELayer.ScreenFixed2D;
         // Holds the reciprocal of PixelsPerMM, so multiplying by it turns pixel counts into scene
         // size; at 4 pixels per mm the cross arm is 7 * 0.25 = 1.75, and the 0.014 floor applies
         // only at very high densities.
         double pixelsPerMM = 1.0 / Lux.UIScene.PixelsPerMM;
         double sizeX = Math.Max( 7.0 * pixelsPerMM, 0.014 );
         Point2 p = mPtIn;

         Lux.Draw( EDraw.Lines, Geo.P2( p.X - sizeX, p.Y, 
                                        p.X + sizeX, p.Y, 
                                        p.X, p.Y - sizeX, 
                                        p.X, p.Y + sizeX ) );

         if( iDrawSnapPoint ) 
         {
            sizeX = Math.Max( 5.0 * pixelsPerMM, 0.01 );
            p = mPtSnap;
            Lux.Draw( EDraw.Lines, Geo.P2( p.X - sizeX, p.Y - sizeX, 
                                           p.X + sizeX, p.Y + sizeX, 
                                           p.X - sizeX, p.Y + sizeX, 
                                           p.X + sizeX, p.Y - sizeX ) );
         }

         if( mSnap != ESnap.None ) 
         {
            sizeX = Math.Max( 3.0 * pixelsPerMM, 0.006 );
            p = mPtSnap;
            Lux.Draw( EDraw.Quads, Geo.P2( p.X - sizeX, p.Y - sizeX, 
                                           p.X + sizeX, p.Y - sizeX,
                                           p.X + sizeX, p.Y + sizeX, 
                                           p.X - sizeX, p.Y + sizeX ) );

            // The label is skipped for an On snap onto a construction line, where that line's
            // alignment label is shown instead.
            if( mSnap != ESnap.On || mUsedCons1 == -1 ) 
            {
               if( AllSnaps ) 
                  DrawText( mPtSnap, mSnap.XL().ToLower(), true );
            }
         }


         if( AllSnaps ) 
         {
            // In two passes, the first draws a square and alignment label at each used line's
            // anchor. The layer then switches to the alternate pen, and the second pass draws each
            // line stretched 1000 units past both points.
            for( int i = 0; i < 2; i++ )
            {
               for( int j = 0; j < 2; j++ )
               {
                  int index = j == 0 ? mUsedCons1 : mUsedCons2;

                  if( index != -1 ) 
                  {
                     var cl = mConsLine[index];
                     double angle = cl.A.AngleTo( cl.B );

                     if( i == 0 ) 
                     {
                        sizeX = 3.0 * pixelsPerMM;
                        p = cl.A;
                        Lux.Draw( EDraw.Quads, Geo.P2( p.X - sizeX, p.Y - sizeX, 
                                                       p.X + sizeX, p.Y - sizeX, 
                                                       p.X + sizeX, p.Y + sizeX, 
                                                       p.X - sizeX, p.Y + sizeX ) );

                        string r;

                        // The label compares the two points' X, then Y, and otherwise shows the
                        // line angle in degrees to one decimal.
                        if( cl.A.X.EQ( cl.B.X ) ) 
                           r = "align:h";
                        else if( cl.A.Y.EQ( cl.B.Y ) ) 
                           r = "align:v";
                        else 
                           r = "align:" + angle.R2D().ToS( 1 );

                        DrawText( p, r, false );
                     }
                     else 
                     {
                        Lux.Draw(EDraw.Lines, new[] { cl.A.RadialMove( -1000.0, angle ), cl.B.RadialMove( 1000.0,  angle ) } );
                     }
                  }
               }

               if( i == 0 )
                  Lux.Layer = ELayer.Drawing2D_AltPen;
            }
         }

         Lux.Layer = old;
      }
      
      /// <summary>
      /// Offsets the label right of pt by a quarter of the text size per character plus a margin,
      /// and above or below by 0.4 of the size plus margin, divided by PixelsPerMM. Example: "node"
      /// gives x = 4 * 15 * 0.25 + 3 = 18 and y = 15 * 0.4 + 3 = 9, each over PixelsPerMM.
      /// </summary>
      private void DrawText( Point2 pt, string text, bool below )
      {
         double textSizeF = 15;
         double pixelsPerMM = Lux.UIScene.PixelsPerMM;
 
         double x = ((double)text.Length * textSizeF * 0.25 + 3.0) / pixelsPerMM;
         double y = (textSizeF * 0.4 + 3.0) / pixelsPerMM;
         
         Lux.DrawBillboardText( text, pt.Move( x, y * ( below ? -1.0 : 1.0 ) ), (float)textSizeF );
      }
      
      /// <summary>
      /// Records a point and direction for construction lines on later Computes. The angle is
      /// normalized first; a stored point with the same angle blocks a duplicate, as does any entry
      /// at the point when the new angle is zero. At most four are kept: the oldest is dropped when
      /// a fifth arrives.
      /// </summary>
      private void AddActivePoint( Point2 pt, double angle )
      {
         if( ! AllSnaps )
            return;

         angle = Geo.NormalizeAngle( angle );

         foreach( Tuple<Point2,double> tuple in mActivePts )
            if( tuple.Item1.EQ( pt ) )
               if( angle.IsZero() || angle.EQ( tuple.Item2 ) )
                  return;

         if( mActivePts.Count == 4 )
            mActivePts.RemoveAt( 0 );

         mActivePts.Add( Tuple.Create( pt, angle ) );
      }

      /// <summary>
      /// Makes pt the best snap only if it is strictly nearer the cursor than mDistSq, returning
      /// true so callers can record which segment or line produced it.
      /// </summary>
      private bool Check( Point2 pt, ESnap type )
      {
         if( ! AllSnaps && type != ESnap.On ) 
            return false;

         double distSq = pt.DistToSq( mPtIn );

         if( distSq < mDistSq ) 
         {
            mDistSq = distSq;
            mPtSnap = pt;
            mSnap = type;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Maps the cursor into each drawing's space by the inverse matrix so bounds and closeness
      /// tests run in local coordinates, and maps the kept segments back out with Xformed. The
      /// count is reset for each drawing and checked against MaxNearbySegments to limit the
      /// pairwise intersection pass, whose cost grows with the square of the list.
      /// </summary>
      private void GatherCloseSegs()
      {
         mSegs.Clear();
         mEnts.Clear();

         // Iterate all the registered drawings.

         foreach( var tuple in mSource.GetDrawings() ) 
         {
            // Map input pt into local drawing/xform space.

            Matrix2 xfm = tuple.Item2;

            Point2 p = mPtIn * xfm.GetInverse();

            // Iterate entities of interest in the drawing.

            int segments = 0;

            foreach( Entity2 ent in tuple.Item1.Entities ) 
            {
               if( segments >= MaxNearbySegments )
                  break;

               if( ! ent.Layer.Visible )
                  continue;
            
               // Cheap bounding-box rejection before individual segments are examined.
               if( ent.Bound.FarFrom( p, mPick ) ) 
                  continue;

               // Arcs and circles are also kept when only their center is within the pick size, so
               // center snaps work away from the curve.
               if( ent is E2Pline ep ) 
               {
                  foreach( Segment s in ep.Pline.Segs )
                     if( s.IsCloseTo( p, mPick ) ) 
                     {
                        mSegs.Add( s.Xformed( xfm ) );
                        mEnts.Add( ep );

                        if( ++segments >= MaxNearbySegments )
                           break;
                     }
                     else if(s.IsCurved && s.Center.DistTo( p ) < mPick ) 
                     {
                        mSegs.Add( s.Xformed( xfm ) );
                        mEnts.Add( ep );

                        if( ++segments >= MaxNearbySegments )
                           break;
                     }
               }
               else if( ent is E2Bendline el ) 
               {
                  // Points are read in pairs, each pair forming one straight segment.
                  for( int i = 0; i < el.Pts.Length; i += 2 )
                  {
                     Segment s = new Segment( el.Pts[i], el.Pts[i+1] );
                  
                     if( s.IsCloseTo( p, mPick ) ) 
                     {
                        mSegs.Add( s.Xformed( xfm ) );
                        mEnts.Add( el );

                        if( ++segments >= MaxNearbySegments )
                           break;
                     }
                  }
               }
               else if( ent is E2Dimension ed ) 
               {
                  // Only polylines inside the dimension's block are searched, and their segments
                  // are credited to the dimension entity.
                  foreach( E2Pline l in ed.Block.Entities.OfType<E2Pline>() )
                     foreach( Segment s in l.Pline.Segs )
                        if( s.IsCloseTo( p, mPick ) ) 
                        {
                           mSegs.Add( s.Xformed( xfm ) );
                           mEnts.Add( ed );

                           if( ++segments >= MaxNearbySegments )
                              break;
                        }
                        else if( s.IsCurved && s.Center.DistTo( p ) < mPick ) 
                        {
                           mSegs.Add( s.Xformed( xfm ) );
                           mEnts.Add( ed );

                           if( ++segments >= MaxNearbySegments )
                              break;
                        }
               }
            }
         }
      }

      private void GatherConstructionLines()
      {
         // Generate construction lines through each active point, each given by two points on it.
         // Line is appended unless it is nearly identical to one already in the list from another source.
         // Note C.A. and C.B. are 10 units apart in model space!

         Point2 p = mPtIn;
         mConsLine.Clear();

         foreach( var tuple in mActivePts )
         {
            // With ConsAngleStep at 90, each active point offers lines at 0 and 90 degrees, and
            // the j == 180 step is replaced by the point's stored angle, skipped when that angle
            // is zero. Only lines passing within the pick size of the cursor are kept.
            for( int j = 0; j <= 180; j += ConsAngleStep )
            {
               double theta = j.D2R();

               if( j == 180 )
               {
                  theta = tuple.Item2;

                  if( theta == 0.0 )
                     continue;
               }
               
               Point2 pt = tuple.Item1;
               Point2 ptB = pt.RadialMove( 10.0, theta );

               if( p.DistToLineSq( pt, ptB ) < mPickSq ) 
               {
                  var cl = new ConsLine() { A = pt, B = ptB };

                  if( ! mConsLine.Any( a => a.Same( cl ) ) )
                     mConsLine.Add( cl );
               }
            }
         }

         // Also lines through the reference point:

         if( ! mPtRef.IsNil ) 
         {
            // The loop stops before 180, so reference lines use only 0 and 90 degrees.
            for( int i = 0; i < 180; i += ConsAngleStep ) 
            {
               Point2 pt = mPtRef;
               Point2 ptB = pt.RadialMove( 10.0, i.D2R() );

               if( p.DistToLineSq( pt, ptB) < mPickSq ) 
               {
                  var cl = new ConsLine() { A = pt, B = ptB };

                  if( ! mConsLine.Any( a => a.Same( cl ) ) )
                     mConsLine.Add( cl );
               }
            }
         }
      }

      /// <summary>
      /// Adds each snap candidate one segment offers: endpoints and midpoint unless it is a full
      /// circle, and center and quadrants for curves. It also adds tangent and perpendicular points
      /// relative to the reference point, plus the on-curve fallback. Each winning candidate sets
      /// mSegClose to index so Segment and Entity can report it.
      /// </summary>
      private void GetSegmentSnap( Segment seg, int index )
      {
         // Check endpoints and midpoint.
   
         if( ! seg.IsCircle )
         {
            // mSegEndpoint lets PostProcess find the segment whose end was snapped.
            if( Check( seg.A, ESnap.Endpoint ) || Check( seg.B, ESnap.Endpoint ) ) 
               mSegClose = mSegEndpoint = index;

            if( Check( seg.Midpoint, ESnap.Midpoint ) )
               mSegClose = index;
         }
   
         // Check circles and arcs.

         if( seg.IsCurved ) 
         {
            Point2 c = seg.Center;
            double r = seg.Radius;
         
            if( Check( c, ESnap.Center ) ) 
               mSegClose = index;

            // Quadrants.
   
            foreach( double lie in seg.GetInteriorQuadrantLies() )
               if( Check( seg.GetPointAt( lie ), ESnap.Quadrant ) ) 
                  mSegClose = index;
   
            // Tangent.
   
            if( ! mPtRef.IsNil ) 
            {
               // Solve tangent point to reference.
               double r_d = c.DistTo( mPtRef );
         
               // Tangents exist only from outside the curve. alpha is the angle at the center
               // between the reference direction and each tangent point; e.g. r = 1 and r_d = 2
               // give asin 0.5 = 30°, so the points sit at phi ± 60°.
               if( r_d > r ) 
               {
                  double phi = c.AngleTo( mPtRef );
                  double alpha = Geo.HALFPI - Math.Asin(r / r_d);
               
                  for( int i = -1; i <= 1; i += 2 ) 
                  {
                     Point2 G = c.RadialMove( r, phi + i * alpha );
                     double distSq = G.DistToSq( mPtIn );

                     // The lie test keeps only points inside the arc's span, and SetSnap replaces
                     // the best directly because the distance was already compared.
                     if( distSq < mDistSq && seg.GetLie( G ).Between( 0.0, 1.0 ) ) 
                     { 
                        SetSnap( distSq, G, ESnap.Tangent );
                        mSegClose = index;
                     }
                  }
               }
               
               // Perpendicular from center.
   
               Point2 p = c.RadialMove( r, c.AngleTo( mPtRef ) );
               // Point on the circle facing the reference point, where a line from it meets the
               // curve at right angles.
               double d = p.DistToSq( mPtIn );

               if( d < mDistSq && seg.GetLie( p ).Between( 0.0, 1.0 ) ) 
               {
                  SetSnap( d, p, ESnap.Perpendicular );
                  mSegClose = index;
               }
            }
               
            // On edge.

            if( mSnap == ESnap.None ) 
            {
               // Fallback used while nothing else has won: the point on the curve toward the
               // cursor, compared with mDistSqOn rather than mDistSq.
               Point2 p = c.RadialMove( r, c.AngleTo( mPtIn ) );
               double d = p.DistToSq( mPtIn );

               if( d < mDistSqOn && seg.GetLie( p ).Between( 0.0, 1.0 ) ) 
               {
                  mDistSqOn = d;
                  mPtOnSnap = p;
                  mSegClose = index;
               }
            }
         } 
         else 
         {
            // Line.

            if( ! mPtRef.IsNil ) 
            {
               // Perpendicular to reference.

               Point2 p = mPtRef.SnapToLine( seg.A, seg.B );
               // p is the foot of the perpendicular from the reference point onto the segment's
               // line, and it counts only within the segment.
               double d = p.DistToSq( mPtIn );

               if( d < mDistSq && seg.GetLie( p ).Between( 0.0, 1.0 ) ) 
               {
                  SetSnap( d, p, ESnap.Perpendicular );
                  mSegClose = index;
               }
            }

            // On edge.

            if( mSnap == ESnap.None ) 
            {
               // Foot of the perpendicular from the cursor, kept as the On fallback when it lies
               // within the segment.
               Point2 p = mPtIn.SnapToLine( seg.A, seg.B );
               double d = p.DistToSq( mPtIn );

               if( d < mDistSqOn && seg.GetLie( p ).Between( 0.0, 1.0 ) ) 
               {
                  mDistSqOn = d;
                  mPtOnSnap = p;
                  mSegClose = index;
               }
            }
         }
      }

      /// <summary>
      /// Runs once after all candidates: promotes the On fallback, then records active points for
      /// later construction lines. Renaming IntersectCons to Intersection comes last, so crossings
      /// on construction lines add no active points.
      /// </summary>
      private void PostProcess()
      {
         // If no snap, but near something then allow this as on.
   
         if( mSnap == ESnap.None && ! mPtOnSnap.IsNil ) 
         {
            mSnap = ESnap.On;
            mPtSnap = mPtOnSnap;
         }

         // Handle cases where we have to find a second segment to show a tangent at.

         if( mSnap == ESnap.Endpoint ) 
         {
            var s = mSegs[mSegEndpoint];
            // A lie below 0.5 means the start was hit. The tangent direction there and its normal
            // become active directions, and every other gathered segment starting or ending at
            // that point adds its own pair, up to the four-entry limit.
            double lie = s.GetLie( mPtSnap ) < 0.5 ? 0 : 1;
            double sl = s.GetSlopeAt( lie );
            AddActivePoint( mPtSnap, sl );
            AddActivePoint( mPtSnap, sl + Geo.HALFPI );

            for( int i = mSegs.Count - 1; i >= 0; i-- )
            {
               if( i != mSegEndpoint ) 
               {
                  s = mSegs[i];
                  
                  if( s.A.EQ(mPtSnap) ) 
                  {
                     double slopeAt = s.GetSlopeAt( 0.0 );
                     AddActivePoint( mPtSnap, slopeAt );
                     AddActivePoint( mPtSnap, slopeAt + Geo.HALFPI );
                  }

                  if( s.B.EQ(mPtSnap) ) 
                  {
                     double slopeAt = s.GetSlopeAt( 1.0 );
                     AddActivePoint( mPtSnap, slopeAt );
                     AddActivePoint( mPtSnap, slopeAt + Geo.HALFPI );
                  }
               } 
            }
         }

         if( mSnap == ESnap.Intersection ) 
         {
            for( int i = 0; i < 2; i++ ) 
            {
               // Only the normals of both intersecting curves are recorded, not their tangents.
               var s = mSegs[i == 0 ? mSegIntersect1 : mSegIntersect2];
               double lie = s.GetLie( mPtSnap );
               double sl = s.GetSlopeAt( lie );

               AddActivePoint( mPtSnap, sl + Geo.HALFPI );
            }
         }

         // These kinds record the point with angle zero, which yields only horizontal and vertical
         // construction lines.
         if( mSnap == ESnap.Center || mSnap == ESnap.Quadrant || mSnap == ESnap.Tangent || mSnap == ESnap.Perpendicular ||  mSnap == ESnap.Midpoint || mSnap == ESnap.Node ) 
            AddActivePoint( mPtSnap, 0.0 );

         if( mSnap == ESnap.IntersectCons )
            mSnap = ESnap.Intersection;
      }

      /// <summary>
      /// Replaces the best snap without comparing; callers check against mDistSq first.
      /// </summary>
      private void SetSnap( double distSq, Point2 pt, ESnap type )
      { 
         if( ! AllSnaps && type != ESnap.On )
            return;

         mDistSq = distSq;
         mPtSnap = pt;
         mSnap   = type;
      }

      private struct ConsLine
      {
         public Point2 A;
         
         public Point2 B;

         /// <summary>
         /// Lines count as the same when both of other's points lie within a squared distance of
         /// 1e-12 of this line, so coincident lines from different sources are stored once.
         /// </summary>
         public bool Same( ConsLine other )
         {
            if( other.A.DistToLineSq( A, B ) > 1.0e-12 )
               return false;

            return other.B.DistToLineSq( A, B ) <= 1.0e-12;
         }
      }

      private CompositeDrawing mSource;

      /// <summary>
      /// Parallel lists in which mEnts[i] owns mSegs[i]; both are rebuilt on each Compute.
      /// </summary>
      private List<Segment>    mSegs  = new List<Segment>();
      private List<Entity2>    mEnts  = new List<Entity2>();

      /// <summary>
      /// Kept across Compute calls, unlike the other lists: up to four points, each with a
      /// direction that is zero when none was given.
      /// </summary>
      private List<Tuple<Point2,double>> mActivePts = new List<Tuple<Point2, double>>();
      private List<ConsLine> mConsLine = new List<ConsLine>();

      private Point2 mPtIn;

      private Point2 mPtRef = Point2.Nil;

      private double mPick;

      private double mPickSq;

      /// <summary>
      /// Squared distance of the best feature snap so far; reset to mPickSq on each Compute.
      /// </summary>
      private double mDistSq;

      private ESnap mSnap;

      private Point2 mPtSnap;

      /// <summary>
      /// Separate best distance for on-curve fallback points.
      /// </summary>
      private double mDistSqOn;

      private Point2 mPtOnSnap;

      /// <summary>
      /// Index into mSegs of the segment behind the snap, or -1.
      /// </summary>
      private int mSegClose = -1;

      private int mSegEndpoint;
      
      private int mSegIntersect1;
      
      private int mSegIntersect2;

      /// <summary>
      /// Indexes into mConsLine of the lines behind the snap, read by Draw; -1 when unused.
      /// </summary>
      private int mUsedCons1 = -1;

      private int mUsedCons2 = -1;

      const int ConsAngleStep = 90;

      /// <summary>
      /// Limit on segments gathered from one drawing.
      /// </summary>
      const int MaxNearbySegments = 32;

      private static List<Point2> mTmp = new List<Point2>();
   }
}
