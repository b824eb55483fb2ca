/*
 * Drives the edit panel and hover tips for the blade setup of the fold operation at the current
 * simulation stage. The blade setup covers the air gap, whether a ZBW blade is used, the carrier
 * side, the blade pick, the mount positions and lengths, and the insert and extract clearances.
 * Properties bound by name to the UI controls read from and write to mOp and mTech, rebuilding
 * mounts through mTech.ReplaceZBWMount. After a change they reassign mTech.SimFrame from the
 * current frame. Blade lengths are edited as comma-separated text shown in millimetres or inches,
 * depending on the owner's unit setting.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.Compression;
using System.Xml.Serialization;
using Flux.Internal;
namespace Flux
{
//=================================================================================================
internal class FoldBladeGlob : FoldGlob
{
	IReadOnlyList<ZBWBlade>	mBlades;
	//-----------------------------------------------------------------------------------------
	FoldBladeGlob(FoldBladeSelectProxy proxy)
		: base(proxy, proxy.Tech, proxy.SimFrame)
	{
		mBlades = mTech.FMachine.ZBWBlades;
	}
	/// <summary>
	/// Returns null unless the current simulation stage is a FoldOp that is not skipped.
	/// </summary>
	public static FoldBladeGlob Make(FoldBladeSelectProxy proxy)
	{
		if(proxy.Tech.SimStage is not FoldOp op || op.IsSkipped)
			return null;
		return new FoldBladeGlob(proxy);
	}
	//-----------------------------------------------------------------------------------------
	public override void GetTips(List<GElement> set)
	{
		Header(mOp.UsesZBWTool ? 298 : 297);
		// A down-fold takes the machine's upper blade and any other fold the lower one; this name
		// is shown only when no ZBW tool is used.
		var blade = mOp.IsDownFold ? mTech.FMachine.UpperBlade : mTech.FMachine.LowerBlade;
		Infos(
			EGTag.Name, mOp.UsesZBWTool ? mOp.ZBWBlade.Name : blade.Name,
			EGTag.AirGap, mOp.AirGap
		);
		if(mOp.UsesZBWTool)
		{
			// The mount line is shown only when the side index falls inside ZBWSides.
			if(ZBWSide.Between(0, ZBWSides.Length-1))
				Info(EGTag.ZBWMount, ZBWSides[ZBWSide]);
			var suffixes = GetSuffixes(EGTag.ZBWLength);
			Info(suffixes[0], EGTag.ZBWLength, BladeLength1);
			if(suffixes.Length > 1)
				Info(suffixes[1], EGTag.ZBWLength, BladeLength2);
		}
	}
	//-----------------------------------------------------------------------------------------
	public override void GetUI(List<GElement> set)
	{
		if(mOp.IsSkipped) return;

		// A pending target frame with a stage is applied once and then cleared. Otherwise, if the
		// simulation is outside the bending phase, it jumps to the op's bending step, or to its
		// first step for a post-bend op.
		if(mTargetFrame?.Stage != null)
		{
			mTech.SimFrame = mTargetFrame;
			mTargetFrame = default;
		}
		else if(mTech.SimFrame.Step.Phase != EFPhase.Bending)
		{
			if(!mOp.IsPostBend)
				mTech.SimFrame = new FSimFrame(mOp[EFPhase.Bending], 0);
			else
				mTech.SimFrame = new FSimFrame(mOp.Steps[0], 0);
		}
		Header(291.XL(mOp.SeqNo+1));
		// The air gap runs from 0.2 up to the machine's maximum in steps of 0.1, and is editable
		// only on post-bend operations.
		Number(
			EGTag.AirGap, "AirGap", 0.2, mTech.FMachine.MaxAirGap, 0.1,
			tool: mOp, enabled: mOp.IsPostBend
		);
		var useBladeCb = CheckBox(EGTag.UseZBWBlade, nameof(UseZBWBlade));
		if(mBlades.Count == 0)
			useBladeCb.Disable(289);
		else if(mOp.TooLongForZBW)
			useBladeCb.Disable(290);

		// When the op already has ZBW mounts, the checkbox is enabled and its tooltip cleared,
		// overriding either disable reason set above.
		if(mOp.ZBWMounts.Length != 0)
		{
			useBladeCb.Disabled = false;
			useBladeCb.ToolTip = null;
		}
		if(UseZBWBlade)
		{
			var lengSuffixes = GetSuffixes(EGTag.ZBWLength);
			var posSuffixes  = GetSuffixes(EGTag.ZBWPosition);
			using(new Expander(this, EGTag.ZBWMount1))
			{
				Choices(EGTag.ZBWMount, nameof(ZBWSide), nameof(ZBWSides));
				Choices(EGTag.ZBWBlade, nameof(ZBWBlade), nameof(ZBWBlades));
				set.Add(new GTextBox(posSuffixes[0],  EGTag.ZBWPosition1, this, nameof(Position1), -3000, 3000, 1.0));
				set.Add(new GTextBox(lengSuffixes[0], EGTag.ZBWLength1  , this, nameof(BladeLength1)));
			}
			// The second mount block appears only when GetSuffixes yields two labels, which
			// happens for side index 2.
			if(lengSuffixes.Length > 1)
			{
				using(new Expander(this, EGTag.ZBWMount2))
				{
					set.Add(new GTextBox(posSuffixes[1],  EGTag.ZBWPosition2, this, nameof(Position2), -3000, 3000, 1.0));
					set.Add(new GTextBox(lengSuffixes[1], EGTag.ZBWLength2  , this, nameof(BladeLength2)));
				}
			}
			using(new Expander(this, EGTag.ZBWClearance))
			{
				Number(
					EGTag.ZBWInsertClear, "ZBWInsertClearance", 0, 200, 1.0, 1,
					tool: mOp
				);
				Number(
					EGTag.ZBWExtractClear, "ZBWExtractClearance", 0, 200, 1.0, 1,
					tool: mOp
				);
			}
		}
		AddSetupUI();

		Navigate(GNavigate.EDir.Prev, EGTag.PrevFold, () => GotoStage(-1));
		Navigate(GNavigate.EDir.Next, EGTag.NextFold, () => GotoStage(+1));
	}
	public override void OnFocused(GElement elem)
	{
		// Focusing either clearance field moves the simulation to the middle (0.5) of the matching
		// engage or release step, if the op has that step.
		var phase  =
			elem.Tag switch
			{
				EGTag.ZBWInsertClear => EFPhase.StartZBWEngage,
				EGTag.ZBWExtractClear => EFPhase.StartZBWRelease,
				_ => EFPhase.None
			};
		if(phase != EFPhase.None)
		{
			var step = mOp[phase];
			if(step != null)
			{
				mTech.SimFrame = new FSimFrame(step, 0.5);
			}
		}
	}
	//-----------------------------------------------------------------------------------------
	string BladeLength1 { get => BladeLengthGet(0); set => BladeLengthSet(0, value); }
	string BladeLength2 { get => BladeLengthGet(1); set => BladeLengthSet(1, value); }
	//-----------------------------------------------------------------------------------------
	string BladeLengthGet(int nMount)
	{
		var mounts = mOp.ZBWMounts;
		if(mounts.Length <= nMount)
			return "";

		var mount = mounts[nMount];
		var text  = "";
		var digs  = mTech.Owner.Info.Unit == EUnit.Metric ? 0 : 2;
		for(int i=0; i<mount.Spans.Length; i++)
		{
			var span = mount.Spans[i];
			if(i > 0)
				text += ", "+((mount.Spans[i-1].Max - span.Min)*Scale).ToS(digs)+", ";
			else if(span.Min > 0.1)
				text += (-span.Min*Scale).ToS(digs)+", ";
			text += (span.Length*Scale).ToS(digs);
		}
		return text;
	}
	//-----------------------------------------------------------------------------------------
	void BladeLengthSet(int nMount, string text)
	{
		var x     = 0.0;
		var spans = new List<DRange>();
		var dims  = (from a in text.Split(',') select a.ToDouble()/Scale).ToArray();

		foreach(var dim in dims)
		{
			if(dim > 0.1)
				spans.Add(new DRange(x, x + dim));
			x += Math.Abs(dim);
		}
		var mount = mOp.ZBWMounts[nMount];
		mTech.ReplaceZBWMount(mount, new ZBWMount(mTech, mount.Blade, mount.Kind, spans));
		mOp.BackDuringZBWEngage();
	}
	//-----------------------------------------------------------------------------------------
	string[] GetSuffixes(EGTag tag)
	{
		var text = tag.XL();
		// Side index 2 is the joined option that ZBWSides appends as a third entry, and it needs
		// separate labels for the two mounts.
		if(ZBWSide != 2)	return new[] { text           };
		else				return new[] { text+" 1", text+" 2" };
	}
	//-----------------------------------------------------------------------------------------
	float Position1 
	{ 
		get  => mOp.ZBWMounts[0].IsLeft ? mOp.ZBWLeft : mOp.ZBWRight;
		set
		{
			// Only a left-side first mount is clamped. With joined blades it stays at least 1
			// below Position2. Otherwise it stays at least the carrier gap plus 1 below Position2,
			// unless Position2 is NaN.
			if(mOp.ZBWMounts[0].IsLeft)
			{
				if(mOp.NeedsJoinedBlades)
					value = Math.Min(Position2-1, value);
				else if(!Position2.IsNaN())
					value = Math.Min(Position2-mTech.MinZBWCarrierGap(mOp.IsDownFold)-1, value);
				mOp.ZBWLeft = value;
			}
			else
				mOp.ZBWRight = value; 
			mTech.SimFrame = new FSimFrame(mTech.SimFrame);
		}
	}
	//.........................................................................................
	float Position2 
	{ 
		get => mOp.ZBWRight;
		set
		{
			// Position2 is kept above Position1 by 1 for joined blades, or otherwise by the
			// minimum carrier gap plus 1.
			if(mOp.NeedsJoinedBlades)
				value = Math.Max(Position1+1, value);
			else
				value = Math.Max(Position1+mTech.MinZBWCarrierGap(mOp.IsDownFold)+1, value);
			mOp.ZBWRight = value; 
			mTech.SimFrame = new FSimFrame(mTech.SimFrame);
		}
	}
	//.........................................................................................
	double Scale => mTech.Owner.Info.Unit == EUnit.Metric ? 1 : 1/25.4;
	//-----------------------------------------------------------------------------------------
	bool UseZBWBlade 
	{
		// The op counts as using a ZBW blade whenever its ZBWCode is nonzero.
		get => (int)mOp.ZBWCode != 0; 
		set
		{
			if(value)
			{
				// Two-step X feed is switched on only if TryUseZBWBlade actually left the op using
				// a ZBW tool. Turning the blade off clears both positions to NaN.
				mOp.TryUseZBWBlade(-1);
				if(mOp.UsesZBWTool)
				{
					mOp.TwoStepUsingXFeed = true;
				}
			}
			else
				mOp.ZBWLeft = mOp.ZBWRight = float.NaN;
			mTech.SimFrame = new FSimFrame(mTech.SimFrame);
			mTech.Redraw();
			Refresh();
		}
	}
	//.........................................................................................
	int ZBWBlade
	{
		// Looks up the first mount's blade in the blade name list. The clamp turns a not-found -1
		// into index 0.
		get => LinqExtensions.IndexOf(ZBWBlades, mOp.ZBWMounts.FirstOrDefault()?.Blade).Clamp(0, 99999);
		set
		{
			// Gathers the distinct mounts of every op sharing a mount with this op, so each shared
			// mount is replaced once. Each keeps its kind and spans and takes the newly picked
			// blade.
			mTech.Ops.Where(op => op.ZBWMounts.Intersects(mOp.ZBWMounts)).
				SelectMany(a => a.ZBWMounts).Distinct().
				ForEach(mount =>
				{
					mTech.ReplaceZBWMount(mount, new ZBWMount(mTech, ZBWBlades[value], mount.Kind, mount.Spans));
				});
			DataToScreen(EGTag.ZBWInsertClear, EGTag.ZBWExtractClear);
		}
	}
	//.........................................................................................
	string[] ZBWBlades => (from a in mBlades select a.Name).ToArray();
	//-----------------------------------------------------------------------------------------
	int ZBWSide			
	{ 
		// With one side or none, the side is reported as 0 and setting it has no effect.
		get => ZBWSides.Length <= 1 ? 0 : mOp.ZBWBladeSide;
		set
		{
			if(ZBWSides.Length > 1)
			{
				mOp.ZBWBladeSide = value;
				mTech.SimFrame = new FSimFrame(mTech.SimFrame);
				Refresh();
			}
		}
	}
	//.........................................................................................
	string[] ZBWSides { get
	{
		var sides = new List<int>();
		// Down-folds offer carriers 2 and 3 and other folds carriers 0 and 1, each only if
		// installed.
		if(mOp.IsDownFold)
		{
			if(mTech.ZBWCarriers[2].Installed) sides.Add(292);
			if(mTech.ZBWCarriers[3].Installed) sides.Add(293);
		}
		else
		{
			if(mTech.ZBWCarriers[0].Installed) sides.Add(292);
			if(mTech.ZBWCarriers[1].Installed) sides.Add(293);
		}
		var joinBlades =mOp.NeedsJoinedBlades;
		// Joining is also offered when the widest gap between consecutive X spans exceeds the
		// minimum carrier gap. For example, spans ending at 100 and starting at 400 give a gap of
		// 300, which beats a minimum gap of 200.
		if(mOp.XSpans.Length > 1)
		{
			var maxGap = mOp.XSpans.SelectPair((a, b) => b.Min-a.Max).Max();
			if(maxGap > mTech.MinZBWCarrierGap(mOp.IsDownFold))
				joinBlades = true;
		}
		// The joined option is added only when both carriers are installed, so it is always index
		// 2.
		if(joinBlades && sides.Count == 2) 
			sides.Add(294); 
		return (from a in sides select a.XL()).ToArray();
	} }
}
}
