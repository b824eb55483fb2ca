namespace Flux
{
	/// <summary>Other fingers a brake may have in place of the standard ones (L: the left finger's, R: the right's);
	/// a variant is offered where the brake's mechanism has a node of its name.</summary>
	public enum EBGVariant { Standard, HighL, HighR, WideL, WideR }

	/// <summary>The backgauge as the bending view shows and tests it: the fingers' nodes and surfaces, the finger variants
	/// chosen, the collision test and its last result.</summary>
	public partial class BendTech
	{
		/// <summary>The fingers' nodes (made with the first use)</summary>
		public BGMinder SimBGMinder => mBGMinder ??= new BGMinder(this);
		BGMinder mBGMinder;

		/// <summary>What to pass to Hub.Modified so that the views showing the bending repaint</summary>
		public object RepaintFlag => this;

		/// <summary>The surfaces of each finger, bottom up</summary>
		public BGSurfDef[][] BGSurfaces
			=> mBGSurfaces ??= Enumerable.Range(0, BMachine?.BGCount ?? 0)
					.Select(n => GetBGSurfNames(n).Select((name, k) => new BGSurfDef(n, k, name)).ToArray()).ToArray();
		BGSurfDef[][] mBGSurfaces;

		/// <summary>Every finger's surfaces; with forSheet only those as high as half the sheet's thickness at least (an
		/// edge can lie against them)</summary>
		public IEnumerable<(int NBG, BGSurfDef Flat)> EnumBGSurf(BendOp op, bool forSheet)
			=> BGSurfaces.SelectMany(a => a).Where(s => !forSheet || s.DZ >= op.Thickness / 2).Select(s => (s.NBG, s));

		/// <summary>The variant of the left and of the right finger: shown in the mechanism where it has a node of that name</summary>
		public EBGVariant BG1Variant { get => mBGVariant[0]; set => SetBGVariant(0, value); }
		public EBGVariant BG2Variant { get => mBGVariant[1]; set => SetBGVariant(1, value); }
		readonly EBGVariant[] mBGVariant = new EBGVariant[2];

		void SetBGVariant(int n, EBGVariant v)
		{
			mBGVariant[n] = v;
			foreach (var node in SimMechanism?.DeepEnumTree.Where(a => a.Variants != null) ?? [])
			{
				int i = Array.FindIndex(node.Variants, a => a.Name.Equals(v.ToString(), StringComparison.OrdinalIgnoreCase));
				if (i >= 0) node.NVariant = i + 1;
				else if (node.Variants.Any(a => a.Name.EndsWith(n == 0 ? 'L' : 'R'))) node.NVariant = 0;
			}
			CodeDirty = true;
			PFire(EProp.Positions);
		}

		/// <summary>The collision test and what it last found</summary>
		public BendCrasher Crasher => mCrasher ??= new BendCrasher(this);
		BendCrasher mCrasher;
		public BCrashState CrashState => mCrashState ??= new BCrashState(BMachine?.BGCount ?? 0);
		BCrashState mCrashState;
	}
}
