/*
 * Builds the panel for one fold section: a header, buttons that flip sides, reorder the sequence
 * or show flat drawings, and navigation to neighbouring sections. Flip and EditSequence each build
 * an Internal.FoldSeqRequest and pass it to FTooler.Retool. GotoSection moves the simulation frame
 * and the selection. ShowDrawing unfolds the model into a new part and passes it to Hub.Edit.
 * Sequence edits work on the unskipped sections and treat a run of neighbours whose names share a
 * first character as one bunch.
 */
using Geo;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
	internal class FoldSectionGlob: FoldGlob
	{
		/// <summary>
		/// Snapshot of the tech's sections taken at construction, skipped ones included; positions
		/// in it drive the header number and which side Flip toggles.
		/// </summary>
		List<FoldSection> mSections;

		enum ESeq
		{
			//order simplest -> more complex
			BunchEarlier,
			SideEarlier,
			BunchLater,
			SideLater,
		}
		public FoldSectionGlob(FoldSection sec): base( sec, sec.FTech )
		{
			mSections = sec.FTech.Sections.ToList();
		}
		public override void GetUI( List<GElement> set )
		{
			mSection = mOp.Section; //not needed except for new/collection ops
			if( !mSection.IsSkipped )
			{
				int i = mSections.IndexOf( mSection );
				// The header number is one-based and counts skipped sections too.
				Header( "xl({0}, si1)xl".F(i+1,mSection.Name) );
				Button( mTech.Rotary ? EGTag.DefineRotOrder : EGTag.DefineSequence, Flip ).NoGang = true;
				// Reordering and prev/next are only offered when at least two sections are
				// unskipped.
				if( mSections.Count( a => !a.IsSkipped ) > 1 )
					Button( "xl(edit_seq)xl", EditSequence );
				Button( EGTag.ShowDrawing, ShowAllDrawings );
				if( mSections.Count( a => !a.IsSkipped ) > 1 )
				{
					Navigate( GNavigate.EDir.Prev, EGTag.PrevSection,() => GotoSection( -1 ) );
					Navigate( GNavigate.EDir.Next, EGTag.NextSection,() => GotoSection(  1 ) );
				}
				Navigate( GNavigate.EDir.Down, EGTag.ToFoldOps, mSection.Ops[0] );
			}
		}
		void Flip()
		{
			Internal.FoldSeqRequest req = new Internal.FoldSeqRequest( mTech );
			int idx = mSections.IndexOf( mSection );
			// Only the current section's side is toggled, except on a rotary tech, where every
			// side is toggled.
			for( int i = 0; i < req.Sides.Count; i ++ )
				if( i == idx || mTech.Rotary )
					req.Sides[i].Flipped = ! req.Sides[i].Flipped;
			FTooler.Retool( mSection.FTech, req );
		}
		void GotoSection( int delta )
		{
			List<FoldSection> unskipped = mTech.UnskippedSections;
			int place = unskipped.IndexOf( mSection );
			// Adding Count before the modulo wraps in both directions: with 3 sections, place 0
			// and delta -1 gives (0-1+3)%3 = 2, the last section.
			var target = unskipped[(place + delta + unskipped.Count) % unskipped.Count];
			mTech.SimFrame = new FSimFrame( target.Ops[0] );
			BHub.Selection = target;
		}
		void EditSequence()
		{
			List<FoldSection> hackedSections = mSections.Where( a => !a.IsSkipped ).ToList();

			int place = hackedSections.IndexOf( mSection );
			bool noMoreLower = false, noMoreHigher = false;;
			// pack grows outward from the current section over neighbours whose names start with
			// the same character; noMoreLower and noMoreHigher record whether a differently
			// lettered section lies before or after it, which is what lets the whole bunch move.
			List<FoldSection> pack = new List<FoldSection>() { mSection };
			for( int i = place - 1; i >= 0; i-- )
				if( hackedSections[i].Name[0] == mSection.Name[0] )
					pack.Insert( 0, hackedSections[i] );
				else
				{
					noMoreLower = true;
					break;
				}
			for( int i = place + 1; i < hackedSections.Count; i++ )
				if( hackedSections[i].Name[0] == mSection.Name[0] )
					pack.Add( hackedSections[i] );
				else
				{
					noMoreHigher = true;
					break;
				}

			var wordings = new List<string>();
			var cmds = new List<ESeq>();
			var fmt0 = "xl(seq_1_first)xl";
			var fmt1 = "xl(seq_1_last)xl";
			var packStr = String.Join( "+", pack.Select( a => a.Name ) );
			var sideStr = mSection.Name;
			if( noMoreLower )
			{
				wordings.Add( string.Format( fmt0, packStr ) );
				cmds.Add( ESeq.BunchEarlier );
			}
			// Single-side moves are offered only inside a bunch of two or more, and never past
			// either end of the list.
			if( place > 0 && pack.Count > 1 )
			{
				wordings.Add( string.Format( fmt0, sideStr ) );
				cmds.Add( ESeq.SideEarlier );
			}
			if( noMoreHigher )
			{
				wordings.Add( string.Format( fmt1, String.Join( "+", pack.Select( a => a.Name ) ) ) );
				cmds.Add( ESeq.BunchLater );
			}
			if( place < hackedSections.Count - 1 && pack.Count > 1 )
			{
				wordings.Add( string.Format( fmt1, sideStr ) );
				cmds.Add( ESeq.SideLater );
			}
			int choice = UI.PickOne( wordings, -1 );
			// A result of -1 returns without changing the sequence.
			if( choice == -1 )
				return;
			var cmd = cmds[choice];
			// list collects the new order: the sections kept in front, then the moved side or
			// bunch, then every remaining section in its current order, skipped ones included.
			var list = new List<FoldSection>();			//sides
			switch( cmd )
			{
				case ESeq.BunchEarlier:
					// Both bunch moves first rewind place to the start of the bunch.
					while( place > 0 && hackedSections[place-1].Name[0] == hackedSections[place].Name[0] )
						place--;
					// Finds the start of the preceding bunch and keeps only what lies before it,
					// so the bunch jumps ahead of it: with A1,B1,B2,C1 and B2 current, the order
					// becomes B1,B2,A1,C1.
					for( int i = place - 1; i >= 0; i-- )
						if( i == 0 || hackedSections[i-1].Name[0] != hackedSections[i].Name[0] )
						{
							list.AddRange( hackedSections.Take( i ) );
							break;
						}
					break;
				case ESeq.SideEarlier:
					// Keeping everything before the previous section and then adding the current
					// one swaps the current section with its predecessor.
					list.AddRange( hackedSections.Take( place - 1 ) );
					break;
				case ESeq.SideLater:
					list.AddRange( hackedSections.Take( place ) );
					// The next section goes in before the current one, swapping the two.
					list.Add( hackedSections[place + 1] );
					break;
				case ESeq.BunchLater:
					while( place > 0 && hackedSections[place-1].Name[0] == hackedSections[place].Name[0] )
						place--;
					list.AddRange( hackedSections.Take( place ) );
					place += pack.Count;
					// Skips past the bunch and keeps the whole following bunch in front, so
					// A1,B1,B2,C1 with B2 current becomes A1,C1,B1,B2.
					for( int i = place; i < hackedSections.Count; i++ )
						if( i == hackedSections.Count - 1 || hackedSections[i+1].Name[0] != hackedSections[i].Name[0] )
						{
							list.AddRange( hackedSections.Skip( place ).Take( i - place + 1 ) );
							break;
						}
					break;
			}
			if( cmd == ESeq.BunchEarlier || cmd == ESeq.BunchLater )
				list.AddRange( pack );
			else
				list.Add( mSection );
			foreach( var section in mSections )
				if( ! list.Contains( section ) )
					list.Add( section );

			Internal.FoldSeqRequest req = new Internal.FoldSeqRequest();
			list.ForEach( a => req.Sides.Add( new Internal.FoldSeqRequest.Side( a ) ) );

			FTooler.Retool( mTech, req );
		}
		void ShowAllDrawings()
		{
			foreach( var section in mTech.UnskippedSections )
				ShowDrawing( section );
		}
		void ShowDrawing( FoldSection section )
		{
			var tech = section.FTech;
			var mod = tech.Model;
			var plane = mod.Baseplane;
			var u = new Unfolder( mod ) { AddBendLimitLines = true };
			u.Process( out Drawing2 dwg, EDoFlags.InTool );
			var part = new Part()
			{
				Thickness = tech.Thickness,
				Dwg = dwg
			};
			Point3 cen0 = default;
			Layer2 solid;
			if( tech.Rotary )
			{
				var tr = new PoseSheet( mod, PoseSheet.ETech.Centering, true );
				// cen0 is the centering origin mapped through the base plane's pose; every mark
				// added below is shifted by it.
				cen0 = tech.Centering.Center.Org * tr[ plane ].XfmToMC;
				if( tech.Centering.FlipFlat )
				{
					// The mirror sits between translations by -cen0 and +cen0, so it acts about
					// cen0 rather than the drawing origin.
					Matrix2 xfm = Matrix2.Translation( Geo.V2( -cen0.X, - cen0.Y ) ) * Matrix2.HMirror * Matrix2.Translation( Geo.V2( cen0.X, cen0.Y ) );
					dwg.Entities.ForEach( a => a.XForm( xfm ) );
				}

				var cen =  section.Centering;
				var ctr = ((Point2)cen.CenterShift.Rotated( -cen.Theta ));
				var r = -( FoldUtil7K.HubYAtLastBend( section ) + section.FTech.FMachine.JawRadius );
				var p = Point2.Zero.RadialMove( r, Math.PI / 2 - cen.Theta );
				// The marks are a 30-unit cross at the centre, a line from the centre to p at
				// distance r in a direction set by Theta, and an open circle of radius 40 around
				// the shifted centre.
				var shp = new List<Pline>(){Pline.MakeLine( Geo.P2( -15, -15 ), Geo.P2( 15, 15 ) ), Pline.MakeLine( Geo.P2( -15, 15), Geo.P2( 15, -15 ) ), Pline.MakeLine( Point2.Zero, p ),};
				var cir = Pline.MakeCircle( ctr, 40 );
				cir.IsOpen = true;
				shp.Add( cir );
				shp.ForEach( a => a.Move( cen0.X, cen0.Y ) );
				solid = new Layer2( "solid", Color32.Blue, ELType.Continuous, 0 );
				dwg.Layers.Add( solid );
				shp.ForEach( a => dwg.Entities.Add( new E2Pline( a ) { Layer = solid } ) );
				dwg.Entities.Add( new E2Point( Geo.P2( p.X + cen0.X, p.Y + cen0.Y ) ) );
			}
			//border
			var partsize = new Layer2( "partsize", Color32.Blue, ELType.Dashed, 0 );
			dwg.Layers.Add( partsize );
			// Both borders come from this glob's tech, not from the tech of the section being
			// drawn.
			dwg.Entities.Add( new E2Pline( mTech.PartBound ) { Layer = partsize } );
			var basesize = new Layer2( "basesize", Color32.Magenta, ELType.DashDot, 0 );
			dwg.Layers.Add( basesize );
			dwg.Entities.Add( new E2Pline( mTech.BaseBound ) { Layer = basesize } );

			part.Info.Name = section.Name;
			// Each call hands a new part named after its section to Hub.Edit.
			Hub.Edit( part );
		}
	}
}
