/*
 * Abstract base for panels that edit one fold stage. The constructor takes the stage from the
 * edited object when that object is one of the tech's IStages; otherwise it uses the current sim
 * frame's stage. It caches that stage's op and section. While attached, the panel watches the
 * tech: a SimFrame change redraws and updates the simulate slider, and a Stage change re-reads the
 * stage and calls the overridable OnStageChanged. Shared helpers build mask and unmask error
 * buttons with rendered tooltips, step between stages, and open the setup editor.
 */
using static Flux.G;

namespace Flux
{
	internal abstract class FoldGlob : Glob
	{
		/// <summary>
		/// Set once at construction, and true only when the panel opened on the load stage; it lets
		/// OnStageChanged follow later moves to the load stage.
		/// </summary>
		private bool mLoadStageOK;

		protected readonly FoldTech mTech;
		protected FSimStage mStage;

		protected FoldOp? mOp ;
		protected FoldSection? mSection ;
		protected FSimFrame mTargetFrame;

		protected FoldGlob (object? obj, FoldTech tech) : base (obj)
		{
			mTech = tech ;

			mStage  = mTech.SimFrame.Stage ;
			mLoadStageOK = mStage is FLoadStage ;

			// Any other object, or a stage outside IStages, keeps the frame's stage.
			if (obj is FSimStage stage)
				if (mTech.IStages.Contains (stage))
					mStage = stage;

			mOp  = mStage.Op;
			mSection = mStage.Op.Section ;
		}

		protected FoldGlob (object? obj, FoldTech tech, FSimFrame frame)
			: this (obj, tech)
		{
			mTargetFrame = frame;
		}

		/*
					===========================

							COMMON UTILITIES

					===========================

		*/

		protected void AddMaskErrorUI (FSimStage stage)
		{
			EFStatus errs = stage.State.E () ;

			// Active errors get a Mask button. With none active, an Unmask button appears only
			// when the raw state still holds errors that masking hid.
			if (errs != 0)
			{
				object tip = RenderErrorTip (errs, true);
				Button (EGTag.MaskError,
						() =>
						{
							stage.MaskErrors (true);
							mTech.CodeDirty = true ;
							Glob.Refresh();
						}, 0, false, false) .ToolTip = tip ;
			}
			else
			{
				EFStatus rawErrs = stage.RawState.E () ;

				if (errs != rawErrs)
				{
					object tip = RenderErrorTip (rawErrs, false);
					Button (EGTag.UnmaskError,
							() =>
							{
								stage.MaskErrors (false);
								mTech.CodeDirty = true ;
								Glob.Refresh();
							}, 0, false, false) .ToolTip = tip ;
				}
			}
		}

		protected override void OnAttach ()
		{
			mTech.PWatch (OnTechPropChanged) ;
		}

		protected override void OnDetach ()
		{
			mTech.PUnwatch (OnTechPropChanged) ;
		}

		protected virtual void OnStageChanged ()
		{
			if (mTech.SimStage is FLoadStage stage && mLoadStageOK)
			{
				mStage  = stage;
				// The load stage has no op of its own, so the first op and its section stand in.
				mOp = mTech .Ops [0] ;
				mSection = mOp.Section ;
				Glob.Refresh();
			}
			else if (mTech.SimStage is FoldOp op && ! op.IsSkipped)
			{
				mStage  = mOp = op;
				mSection = mOp.Section ;
				Glob.Refresh();
			}
			else
			{
				// Any other stage, such as a skipped op, drops the selection instead of
				// retargeting.
				BHub.ClearSelection () ;
			}
		}

		protected object RenderErrorTip (EFStatus state, bool red)
		{
			state = state.E () ;

			string tip = "" ;
			string icon = red ? "\n{icon:err}" : "\n{icon:mask}" ;

			// Each of the 64 bits is tested alone. For example, a state with bits 0 and 3 set
			// gives two icon-prefixed lines. Each line holds the ErrId text with "({0}%)" removed,
			// or the flag's own text when no ErrId exists.
			for (int i = 0 ; i < 64 ; i ++)
			{
				EFStatus flag = (EFStatus) (1L << i) ;
				if ((state & flag) != 0)
				{
					tip += icon ;
					if (FSimCell.ErrId .TryGetValue (flag, out int id))
					{
						tip += id . XL () . Replace ("({0}%)", "") ;
					}
					else
					{
						tip += flag . XL () ;
					}
				}
			}
			// Trim removes the leading newline that comes before the first icon.
			return Markdown.Render (tip .Trim (), double.NaN, Theme.EFont.Updater) ;
		}

		protected void GotoStage (int delta)
		{
			if (mStage is FoldOp op)
			{
				// Only unskipped ops take part in stepping; other stages step through the full
				// Stages array.
				var ops = mTech.Ops .Where (a => ! a.IsSkipped) .ToList () ;
				int i   = ops .IndexOf (op) .Wrap (ops.Count, delta) ;
				mTech.SimFrame = new FSimFrame (ops [i]) ;
			}
			else
			{
				var stages = mTech.Stages ;
				int i = stages.IndexOf (mStage) .Wrap (stages.Length, delta) ;
				mTech.SimFrame = new FSimFrame (stages [i]) ;
			}
		}

		/*
					===========================

					   RESPONSE TO USER INPUT

					===========================
		*/

		private void OnTechPropChanged (object? sender, EProp prop)
		{
			if (prop == EProp.SimFrame)
			{
				Redraw () ;
				Glob.DataToScreen (EGTag.Simulate) ;
			}

			if (prop == EProp.Stage)
			{
				mStage = mTech.SimFrame.Stage ;
				// The target frame is cleared before subclasses react to the new stage.
				mTargetFrame = new FSimFrame ((FSimStage?) null) ;
				OnStageChanged () ;
			}
		}

		protected void AddSetupUI ()
		{
			Navigate (GNavigate.EDir.Up, EGTag.EditSetup,
					  new Flux.Internal.FoldSetupProxy (mOp!, Obj), 3054) ;
		}
	}
}
