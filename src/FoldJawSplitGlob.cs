/*
 * Edits how the jaw of the current fold operation is split into pieces. The user picks left and
 * right adjustment steps, an optional extra split piece on each side, and the gaps at those
 * splits. Each GetUI call fetches the available adjustments through JawMinder.GetAdjustments.
 * Changing an adjustment rebuilds the op's JawComposition from its core composition in
 * UpdateOpSpan. The piece and gap properties cache values in fields, where -1 or NaN means not yet
 * read from the op. ResetData clears these caches when the simulated stage changes to another op.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Flux.Internal;

namespace Flux
{
	//=============================================================================================
	internal class FoldJawSplitGlob : Glob
	{
		List<int> mLAdjusts;
		List<int> mRAdjusts;
		int		mLAdjust;
		int		mRAdjust;
		/// <summary>
		/// -1 means the piece choice has not yet been read from mOp.
		/// </summary>
		int		mLPiece = -1;
		int		mRPiece = -1;
		/// <summary>
		/// NaN means the gap has not yet been read from mOp.
		/// </summary>
		float   mLeftGap	 = float.NaN;
		float   mRightGap	 = float.NaN;
		float   mLeftGap1	 = float.NaN;
		float   mRightGap1	 = float.NaN;
		FoldOp	mOp;
		FoldTech  mTech;
		object	mBackObj;

		public FoldJawSplitGlob(FoldJawSplitProxy proxy) : base(proxy)
		{
			mOp			= proxy.Op;
			mTech		= mOp.Tech;
			mBackObj = proxy.BackObj;
		}
		//-----------------------------------------------------------------------------------------
		public static FoldJawSplitGlob Make(FoldJawSplitProxy proxy)
		{
			if(proxy.Op.Tech.SimStage is not FoldOp op || op.IsSkipped)
				return null;
			return new FoldJawSplitGlob(proxy);
		}
		//-----------------------------------------------------------------------------------------
		public override void GetUI(List<GElement> set)
		{
			// Shows the end (1) of the op's Assemble step while the jaw is edited.
			mTech.SimFrame = new FSimFrame(mOp.Steps.First(a => a.Phase == EFPhase.Assemble), 1);
			JawMinder.GetAdjustments(mOp, ref mLAdjusts, ref mRAdjusts, ref mLAdjust, ref mRAdjust);

			Choices(EGTag.Left, nameof(LAdjust), nameof(LAdjusts));
			Number(EGTag.LeftJawGap, nameof(LeftGap), 0, 380, 5, enabled: mOp.LeftGapIdx != -1);
			Choices(EGTag.Right, nameof(RAdjust), nameof(RAdjusts));
			Number(EGTag.RightJawGap, nameof(RightGap), 0, 380, 5, enabled: mOp.RightGapIdx != -1);
			
			Text(EGTag.TotalLength, nameof(OpJawLength), 0, null, false, true);

			// The "use for all" button appears only when some op in the section without an ENW
			// tool has a jaw setup that differs from this one.
			var anyDif = mOp.Section.Ops.Any(a => !a.UsesENWTool && a.IsJawCompDifferent(mOp));
			if(anyDif)
				Button(EGTag.UseForAll, SameJawForAll, 922);

			Separator(EGTag.PackSplit1);
			Choices(EGTag.Left1, nameof(LPiece), nameof(LPieces), false, !mOp.CanHaveExtraSplit);
			
			// A piece index different from the adjust index means an extra split exists, so its
			// gap editor is shown. The gap defaults to 10 and is limited to the current left gap.
			if(LPiece != LAdjust)
			{
				if(mOp.LeftGap1.IsNaN())
					mOp.LeftGap1 = 10;
				mLeftGap1 = mOp.LeftGap1;
				Number(EGTag.LeftJawGap1, nameof(LeftGap1), 0, mOp.LeftGap, 5);
			}
			Choices(EGTag.Right1, nameof(RPiece), nameof(RPieces), false, !mOp.CanHaveExtraSplit);
			
			if(RPiece != RAdjust)
			{
				if(mOp.RightGap1.IsNaN())
					mOp.RightGap1 = 10;
				mRightGap1 = mOp.RightGap1;
				Number(EGTag.RightJawGap1, nameof(RightGap1), 0, mOp.RightGap, 5);
			}
			Header($"{EGTag.PackSplit.XL()}: Bend {mOp.SeqNo+1}");
			Navigate(GNavigate.EDir.Up, EGTag.JawComposition, mBackObj, 458);
		}
		//-----------------------------------------------------------------------------------------
		void OnTechPropChanged(object sender, EProp prop)
		{
			if(prop == EProp.SimStage)
			{
				// Rebinds to the op of the newly simulated stage and drops the cached piece and
				// gap values that belonged to the previous op.
				mOp = (FoldOp)mTech.SimFrame.Stage.Op;
				ResetData();
				Refresh();
			}
		}
		//.........................................................................................
		protected override void OnAttach() => mTech.PWatch(OnTechPropChanged);
		protected override void OnDetach() => mTech.PUnwatch(OnTechPropChanged);
		//.........................................................................................
		void ResetData() 
		{
			mLPiece = mRPiece = -1;
			mLeftGap = mRightGap = mLeftGap1 = mRightGap1 = float.NaN;
		}
		//-----------------------------------------------------------------------------------------
		void SameJawForAll()
		{
			// Copies this op's composition, split indices and split gaps to every op in the
			// section that can have an extra split, then re-centres the section.
			mOp.Section.Ops.Where(a => a.CanHaveExtraSplit).ForEach(a => 
			{ 
				a.JawComposition = mOp.JawComposition;
				a.LeftGapIdx  = mOp.LeftGapIdx; 
				a.RightGapIdx = mOp.RightGapIdx; 
				a.LeftGap1	  = mOp.LeftGap1; 
				a.RightGap1   = mOp.RightGap1; 
			});
			mOp.Section.TryAdjustCenterX();
			mTech.Redraw();
			Refresh();
		}
		//-----------------------------------------------------------------------------------------
		void UpdateOpSpan()
		{
			// n0 is the index of the zero adjustment, the unchanged core. Moving left below n0
			// drops pieces from the front. Moving above it prepends negative piece widths from
			// consecutive adjustment differences. For example, adjustments [0, 50, 150] with
			// mLAdjust 2 prepend -50, then -100, giving [-100, -50, core...].
			var coreComp = mOp.CoreComposition.ToList();

			int n0	= mLAdjusts.IndexOf(0);
			if(mLAdjust < n0)
			{
				for(int i=mLAdjust; i<n0; i++)
					coreComp.RemoveAt(0);
			}
			else
			{
				for(int i=n0; i<mLAdjust; i++)
					coreComp.Insert(0, -(mLAdjusts[i+1]-mLAdjusts[i]));
			}
			// The right side mirrors the left but removes from and appends to the end, using
			// positive widths.
			n0	= mRAdjusts.IndexOf(0);
			if(mRAdjust < n0)
			{
				for(int i=mRAdjust; i<n0; i++)
					coreComp.RemoveLast();
			}
			else
			{
				for(int i=n0; i<mRAdjust; i++)
					coreComp.Add(mRAdjusts[i+1]-mRAdjusts[i]);
			}
			mOp.JawComposition = coreComp.ToArray();
			// Re-centring happens here only when the section holds a single op.
			if(mOp.Section.Ops.Count == 1)
				mOp.Section.TryAdjustCenterX();
			mTech.Redraw();
			Refresh();
		}
		//-----------------------------------------------------------------------------------------
		double OpJawLength => mOp.JawComposition.Sum(Math.Abs);
		string[] LAdjusts => (from n in mLAdjusts select n.WithSign()).ToArray();
		string[] RAdjusts => (from n in mRAdjusts select n.WithSign()).ToArray();
		//-----------------------------------------------------------------------------------------
		string[] LPieces
		{
			get
			{
				var n = 0;
				var opts = new List<string>();
				for(var i=0; i<mLAdjusts.Count; i++)
				{
					if(i == LAdjust)
						opts.Add("None");
					else
						opts.Add(Math.Abs(mLAdjusts[i]) == 199 ? 8008.XL() : $"{8010.XL()} {++n}");
				}
				return opts.ToArray();
			}
		}
		//-----------------------------------------------------------------------------------------
		string[] RPieces
		{
			get
			{
				var n = 0;
				var opts = new List<string>();
				for(var i=0; i<mRAdjusts.Count; i++)
				{
					if(i == RAdjust)
						opts.Add("None");
					else
						opts.Add(Math.Abs(mRAdjusts[i]) == 199 ? 8009.XL() : $"{8010.XL()} {++n}");
				}
				return opts.ToArray();
			}
		}
		//-----------------------------------------------------------------------------------------
		int LPiece
		{
			get
			{
				if(mLPiece == -1)
					mLPiece = mOp.LeftGapIdx == -1 ? LAdjust : mOp.LeftGapIdx;
				return mLPiece;
			}
			set
			{
				mLPiece = value;
				mOp.LeftGapIdx = mLPiece;
				// Picking the adjust index removes the extra split: the index goes back to -1 and
				// the split gap to NaN. Any pick then resets the left gap to the op's MaxLeftGap.
				if(mLPiece == LAdjust)
				{
					mOp.LeftGapIdx = -1;
					mOp.LeftGap1 = LeftGap1 = float.NaN;
				}
				mOp.LeftGap = LeftGap = mOp.MaxLeftGap;
				Refresh();
			}
		}
		//.........................................................................................
		int RPiece
		{
			get
			{
				if(mRPiece == -1)
					mRPiece = mOp.RightGapIdx == -1 ? RAdjust : mOp.RightGapIdx;
				return mRPiece;
			}
			set
			{
				mRPiece = value;
				mOp.RightGapIdx = mRPiece;
				// Picking the adjust index clears the right split. Any pick then resets the right
				// gap to the op's UpperBHSplit.
				if(mRPiece == RAdjust)
				{
					mOp.RightGapIdx = -1;
					mOp.RightGap1 = RightGap1 = float.NaN;
				}
				mOp.RightGap = RightGap = mOp.UpperBHSplit;
				Refresh();
			}
		}
		//.........................................................................................
		float LeftGap 
		{ 
			get
			{ 
				if(mLeftGap.IsNaN())
					mLeftGap = mOp.LeftGap;
				return mLeftGap;
			}
			set { mLeftGap = mOp.LeftGap = value; }
		}
		//.........................................................................................
		float RightGap 
		{ 
			get
			{ 
				if(mRightGap.IsNaN())
					mRightGap = mOp.RightGap;
				return mRightGap;
			}
			set{ mRightGap = mOp.RightGap = value; } 
		}
		//.........................................................................................
		float LeftGap1 
		{ 
			get => mLeftGap1; 
			set{ mLeftGap1 = mOp.LeftGap1 = value; } 
		}
		//.........................................................................................
		float RightGap1 
		{ 
			get => mRightGap1; 
			set{ mRightGap1 = mOp.RightGap1 = value; } 
		}
		//.........................................................................................
		int LAdjust 
		{ 
			get => mLAdjust; 
			set 
			{ 
				// A changed adjustment rebuilds the jaw composition and then resets the extra
				// piece to none.
				if(mLAdjust != value)
				{ 
					mLAdjust = value; 
					UpdateOpSpan(); 
					LPiece = mLAdjust; 
				}
			} 
		} 
		//.........................................................................................
		int RAdjust 
		{ 
			get => mRAdjust; 
			set
			{ 
				if(mRAdjust != value)
				{ 
					mRAdjust = value; 
					UpdateOpSpan(); 
					RPiece = mRAdjust; 
				}
			} 
		} 
	}
}
