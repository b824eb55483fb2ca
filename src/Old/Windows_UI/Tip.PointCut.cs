/*
 * Gives a point cut step its property panel and tooltip: a pierce type choice, delete, selection
 * helpers and, when possible, conversion to a polyline cut. Conversion is offered only when the
 * cut sits on an E2Pline that carries no other step. ToPlineCut checks that same condition again
 * before replacing the step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flux
{
	class PointCutGlob : CutStepGlob
	{
		private readonly PointCut mCut;

		public PointCutGlob(PointCut pc, IStepCollection tech, FlatArranger.Placement pcmt)
			: base(pc, tech, pcmt)
		{
			mCut = pc;
		}

		public PointCutGlob(PointCutVM tvm)
			: this(tvm.Cut, tvm.Tech, tvm.TechPcmt)
		{
		}

		public override void GetUI(List<GElement> set)
		{
			set.Add(new GHeader(EGTag.PointCut));
			set.Add(new GButton(EGTag.Delete, Delete));
			set.Add(new GChoices(EGTag.PierceType, this, "PierceType", "PierceTypes"));
			if (mTech != null
				&& mCut.Entity is E2Pline
				&& !mTech.GetAllStepsOf(mCut.Entity).Except(mCut).Any())
			{
				GButton butt = new GButton(EGTag.ConvertPtToPlineCut, ToPlineCut);
				set.Add(butt);
			}
			if (mTech != null)
			{
				set.Add(new GSelection(EGTag.SelectSimilar, SelectSimilarPointCuts));
				set.Add(new GSelection(EGTag.SelectAllPointCuts, SelectAllPointCuts));
			}
		}

		public override void GetTips(List<GElement> set)
		{
			set.Add(new GHeader(EGTag.PointCut));
			GInfo.Multiple(set,
				EGTag.PierceType, mCut.Settings.Pierce,
				EGTag.Position, mCut.Start);
		}

		/// <summary>
		/// Index into Pierces of the current pierce setting, or -1 when it is not listed. GChoices
		/// reads and writes it by name, along with PierceTypes.
		/// </summary>
		private int PierceType
		{
			get { return Pierces.IndexOf(mCut.Settings.Pierce); }
			set { mCut.Settings.Pierce = Pierces[value]; }
		}

		private string[] PierceTypes
		{
			get
			{
				return Pierces.Select(a => a.XL()).ToArray();
			}
		}

		private void SelectAllPointCuts()
		{
			BHub.Selection = mTech.AllSteps.OfType<PointCut>()
				.Select(x => new CutStepInstance(x, mTech, mTechPcmt));
		}

		private void SelectSimilarPointCuts()
		{
			BHub.Selection = mTech.AllSteps.OfType<PointCut>()
				.Where(x => x.Settings.Pierce == mCut.Settings.Pierce)
				.Select(x => new CutStepInstance(x, mTech, mTechPcmt));
		}

		private void ToPlineCut()
		{
			if (mTech != null
				&& mCut.Entity is E2Pline
				&& !mTech.GetAllStepsOf(mCut.Entity).Except(mCut).Any())
			{
				// The new cut takes this cut's config. It is added before this step is removed,
				// and the selection change is posted to run later.
				PlineCut pc = new PlineCut(mCut.Entity as E2Pline, mCut.Config);
				mTech.Add(pc);
				mTech.Remove(mCut);

				// 000016 Post fixes BUG_00546.6, selection not changed
				BA.Post(() =>
				{
					if (GangSecond)
						BHub.SetSelection(new CutStepInstance(pc, mTech, mTechPcmt), EModifiers.Control);
					else
						BHub.Selection = new CutStepInstance(pc, mTech, mTechPcmt);
				});
			}
		}
		}
}
