/*
 * Presents one part among a trim tech's subparts. The editing panel has a numbered header, an Up
 * link to the owning tech and wrap-around Prev/Next links. The tips panel shows the contour count,
 * the total cut length and a developer-only coplanar count. Three methods pass skip and invert
 * requests straight to the part tech.
 */
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
   /// <summary>
   /// A part onto which cutting curves can be applied
   /// </summary>
   class TrimSubpartTechGlob : Glob
   {
      public TrimSubpartTechGlob( TrimPartCAM subpartTech ) : base( subpartTech ) { }

      TrimPartCAM PartTech => (TrimPartCAM)Obj;

      public override void GetUI( List<GElement> set )
      {
         var parts = PartTech.Parent.Subparts.ToList();

         // The header is numbered, 1-based from the part's position, only when the parent has more
         // than one part.
         set.Add( new GHeader( parts.Count > 1 ? $"Part #{parts.IndexOf( PartTech ) + 1}" : "Part" ) );
         set.Add( new GNavigate( GNavigate.EDir.Up, EGTag.TrimTech, PartTech.Tech ) );

         if( parts.Count > 1 )
         {
            int nn = parts.IndexOf( PartTech );
            // Wrap-around example: with 4 parts, Prev from index 0 is (0 - 1 + 4) % 4 = 3, and
            // Next from index 3 is 4 % 4 = 0.
            set.Add( new GNavigate( GNavigate.EDir.Prev, EGTag.Prev, parts[ ( nn - 1 + parts.Count ) % parts.Count ] ) );
            set.Add( new GNavigate( GNavigate.EDir.Next, EGTag.Next, parts[ ( nn + 1 ) % parts.Count ] ) );
         }
      }

      public override void GetTips( List<GElement> set )
      {
         var parts = PartTech.Parent.Subparts.ToList();

         set.Add( new GHeader( parts.Count > 1 ? $"Part #{parts.IndexOf( PartTech ) + 1}" : "Part" ) );
         set.Add( new GInfo( "Contours", PartTech.Contours.Count ) );
         // Sums the lengths of all contours and formats the total to the environment's UI decimal
         // count.
         set.Add( new GInfo( "Cut length", PartTech.Contours.Sum( a => a.Length ).ToS( (int)FX.Env.UIDecimals ) ) );
         // Counts coplanarity presenters across all contours; the Developer flag limits this row
         // to developers.
         set.Add( new GInfo( "Coplanars", PartTech.Contours.Sum( a => a.CoplanarityInfoPresenters.Count ) ) { Developer = true } ); 
      }

      /// <summary>
      /// Ignore the inner boundary trim contours
      /// </summary>
      void SkipInnerTrims( bool skip )
      {
         PartTech.SkipInnerTrims( skip );
      }

      /// <summary>
      /// Ignore the outer boundary trim contours
      /// </summary>
      void SkipOuterTrim( bool skip )
      {
         PartTech.SkipOuterTrim( skip );
      }

      /// <summary>
      /// Flip the surface being cut
      /// </summary>
      void InvertCutSurface()
      {
         PartTech.InvertCutSurface();
      }
   }
}
