namespace Flux;

/// <summary>Shows the cut sequence of a technology: each atom's paths (as placed), the traverses between them
/// (through their waypoints) and, as aids for sequencing by hand, the atom numbers. While the sequence is played
/// (CurrentAtom &gt; 0) the atoms before CurrentAtom show as cut, the current one highlighted, the rest dimmed.</summary>
public class CutSeqVM : VModel
{
    public CutSeqVM(IStepCollection tech) : base(tech) => Tech = tech;

    public IStepCollection Tech { get; }
    IStepCollection.CutSeqManager Seq => Tech.Sequence;

    /// <summary>The atom reached while playing the sequence (0: the whole sequence shown alike)</summary>
    public int CurrentAtom
    {
        get => mCurrent;
        set
        {   value = Math.Max(0, value);
            if (mCurrent == value)
                return;
            mCurrent = value;
            Redraw();
        }
    }
    int mCurrent;

    /// <summary>Show the atom numbers</summary>
    public bool DrawInteractiveSeqAids
    {
        get => mAids;
        set { mAids = value; Redraw(); }
    }
    bool mAids = true;

    /// <summary>The atoms in the range moved: they show in their new places</summary>
    public void RefreshAtoms(NRange range)
    {
        if (!range.IsEmpty)
            Redraw();
    }

    /// <summary>The traverses changed (order or waypoints)</summary>
    public void RedrawTraverseLines() => Redraw();

    public override void Draw()
    {
        var seq = Seq;
        bool playing = mCurrent > 0 && mCurrent < seq.Count;
        foreach (var atom in seq.Atoms)
        {   var mood = !playing ? (atom.IsSelected || atom.Step.IsSelected ? EMood.Hot : EMood.Normal)
                     : atom.Index == mCurrent ? EMood.Hot : atom.Index < mCurrent ? EMood.Normal : EMood.Dreamy;
            Lux.Layer = ELayer.PathMachine;
            Lux.Color = UILayers.GetColor(ELayer.PathMachine, mood, CutStepVM.KindColor(atom.Step));
            foreach (var p in atom.Toolpaths)
                if (p.Count == 0)
                    Lux.DrawPointMarker(p.P1, 7);
                else
                    Lux.DrawPline(p);
            if (playing && atom.Index > mCurrent)
                continue;
            DrawTraverse(atom, mood);
            if (mAids)
            {   Lux.Layer = ELayer.Annotation;
                Lux.Color = Color32.Black;
                Lux.DrawBillboardText(atom.Label, atom.Start, 11);
            }
        }
    }

    /// <summary>Draws the traverse to the atom dashed, from where the head comes through the waypoints (none when the
    /// head is there already)</summary>
    public static void DrawTraverse(CutAtom atom, EMood mood)
    {
        if (atom.SuppressApproach)
            return;
        Lux.Layer = ELayer.Approach;
        Lux.Color = UILayers.GetColor(ELayer.Approach, mood, Color32.Gray(120));
        Lux.Linetype = ELType.Dashed;
        Lux.Draw(EDraw.LineStrip, atom.TraversePath);
        Lux.Linetype = ELType.Solid;
    }

    /// <summary>Draws all the traverses of the technology's sequence when its "Sequence lines" are on</summary>
    public static void DrawSequenceLines(IStepCollection tech)
    {
        if (tech.DisplaySettings.ShowSequenceLines)
            foreach (var atom in tech.Sequence.Atoms)
                DrawTraverse(atom, EMood.Normal);
    }

    /// <summary>A VModel of the step of the atom whose paths pass nearest to pt, within the pick distance; null if none</summary>
    public VModel Pick(Point2 pt)
    {
        double tol = Lux.PickTolerance / Math.Max(UIScene?.PixelsPerMM ?? 1, 1e-9);
        CutAtom best = null;
        double min = double.MaxValue;
        foreach (var atom in Seq.Atoms)
        {   double d = atom.Toolpaths.Select(a => a.Count == 0 ? a.P1.DistTo(pt) : a.DistTo(pt)).DefaultIfEmpty(double.MaxValue).Min();
            if (d <= tol && d < min)
            {   min = d;
                best = atom;
            }
        }
        if (best == null)
            return null;
        var csi = new CutStepInstance(best.Step, best.Pcmt?.Tech ?? Tech, best.Pcmt);
        if (!mPicked.TryGetValue(csi, out var vm))
            mPicked[csi] = vm = new CutStepVM(csi);
        return vm;
    }

    protected override void OnShow() => Tech.PWatch(OnTechChanged);
    protected override void OnHide() => Tech.PUnwatch(OnTechChanged);

    void OnTechChanged(object sender, EProp prop)
    {
        mPicked.Clear();
        Redraw();
    }

    readonly Dictionary<CutStepInstance, CutStepVM> mPicked = [];
}
